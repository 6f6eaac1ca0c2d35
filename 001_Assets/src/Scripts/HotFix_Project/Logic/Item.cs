/*
 * Collects a pickup as soon as it is flagged as on the ground. Each frame, Update checks
 * bOnGround; when it is set, OnAbsorb credits the resource for the id (a coin or bird food), plays
 * the collect sound, despawns the object and clears the flag. Game over forces the same collection
 * after killing the object's tweens.
 */
using UnityEngine;
using Proxima;

public class Item : Prop
{
    [HideInInspector] public float attractSpeed = 20;
    [HideInInspector] public float attractRange = 100;
    [HideInInspector] public float absorbRange = 1;
    [HideInInspector] public bool bOnGround = false;
    protected bool bUsing = false;

    /// <summary>
    /// Hashed once, so setting the trigger needs no string lookup at run time.
    /// </summary>
    private static readonly int Pickup = Animator.StringToHash("pickup");

    private Collider2D col;
    void OnEnable()
    {
        if(!col)
        {
            col = GetComponent<Collider2D>();
        }
    }
    protected override void Start()
    {
        base.Start();

        if (GameManager.Instance.SceneManager_TD)
        {
            SceneManagerTowerDefense sm = GameManager.Instance.SceneManager_TD;
            sm.OnGameOver += OnGameOver;
        }
    }

    private void OnDestroy()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            SceneManagerTowerDefense sm = GameManager.Instance.SceneManager_TD;
            sm.OnGameOver -= OnGameOver;
        }
    }

    private void OnGameOver(bool gameclear)
    {
        // Tweens on this object are killed before collecting, so none keeps running on the
        // despawned object.
        DG.Tweening.DOTween.Kill(gameObject);
        OnAbsorb();
    }


    public virtual void Update()
    {
        CheckAbsorbByPlayer();
    }

    public virtual void CheckAbsorbByPlayer()
    {
        if(bOnGround)
        {
            OnAbsorb();
        }
    }

    //被玩家吸收
    public virtual void OnAbsorb()
    {
        //对应资源计数+折算
        if (id == EPropId.misc_coin)
        {
            PlayerController.Instance.AddCoin(1, false);
            GetComponent<Animator>().SetTrigger(Pickup);
        }
        else if(id == EPropId.misc_birdfood)
        {
            ItemManager.birdFood.Value += 1;
        }

        GetComponent<AudioComponent>()?.PlayAudio(AudioManager.AudioType.sfx_item_collect);

        GameManager.Instance.Despawn(this.transform);

        // Clearing the flag stops Update from absorbing the item again.
        bOnGround = false;
    }

    public virtual void BeginUse()
    {
        bUsing = true;
    }

    public virtual void EndUse()
    {
        bUsing = false;
    }
}
