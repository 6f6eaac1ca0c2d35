/*
 * Tracks an energy pool on a game object. All changes go through ModEnergy, which scales gains and
 * losses by separate modifiers, clamps the result, and fires the empty and full events only when a
 * change crosses those bounds. Update feeds auto-recovery into the same path every frame and keeps
 * a pooled UI slider following the object. The slider is created in OnEnable and handed back to
 * GameManager on disable or death, and its visibility also follows the player's detail layer.
 */
using System;
using Extensions;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class EnergyComponent : MonoBehaviour
{
    public bool bHideSlider = false;
    public Vector3 SliderOffset = Vector3.up;
    public bool bHideInMax = true;

    [Tooltip("hide when detail layer greater than this")]
    public int hideByDetailLayer = 1;
    
    public float EnergyRcvSpdMod = 1.0f;
    public float EnergyDecSpdMod = 1.0f;
    
    public float Energy
    {
        get => energy;
        // The slider is refreshed only when the value actually changes, so assigning the same
        // value does nothing.
        set
        {
            var oldVal = energy;
            energy = value;
            if (energy != oldVal)
            {
                UpdateSlider();
            }
        }
    }

    public bool BAutoRecover
    {
        get => bAutoRecover;
        set => bAutoRecover = value;
    }
    
    private bool bAutoRecover = true;
    private float lastTimeModedEnergy;
    public float EnergyRecoverSpeed;
    /// <summary>
    /// This is added to EnergyRecoverSpeed in Update, so a negative offset slows or reverses
    /// auto-recovery.
    /// </summary>
    [HideInInspector] public float energyRcvOffset=0;

    public float MaxEnergy;
    public float initEnergy;
    public float energy;
    public float EnergyPctg => Energy / MaxEnergy;

    private BuffComponent buffComp;

    public UnityAction OnEnergyFull;
    public UnityAction OnEnergyEmpty;
    public static UnityAction<EnergyComponent> OnEnergyEmptyStatic; 
    /// <summary>
    /// Counts instances between Awake and OnDestroy so that the shared static event is cleared once
    /// the last instance is destroyed.
    /// </summary>
    private static int liveCount;
    public UnityAction OnModEnergy;
    public UnityAction OnCostEnergy;

    [SerializeField] private UISlider Slider;
    public Vector3 SliderScale = Vector3.one;
    private Transform root;

    private void Awake()
    {
        liveCount++;
    }

    private void OnEnable()
    {
        // Every enable restarts energy at initEnergy, so a re-enabled object does not keep its
        // earlier value.
        Energy = initEnergy;
        buffComp = GetComponent<BuffComponent>();
        PlayerController.Instance.OnChangeDetailLayer += ChangeDetailLayer;
        SetupSlider();
    }

    private void Start()
    {
        // ModEnergy only reports crossings, so a starting value already at the cap is announced
        // here once.
        if (Energy >= MaxEnergy)
        {
            OnEnergyFull?.Invoke();
        }

        if (TryGetComponent(out HPComponent hpComp))
        {
            hpComp.OnDie += info =>
            {
                if (Slider)
                {
                    GameManager.Instance.Despawn(Slider.transform);
                    Slider = null;
                }
            };
        }
    }

    private void OnDestroy()
    {
        liveCount--;
        if (liveCount <= 0)
            OnEnergyEmptyStatic = null;
    }

    private void OnDisable()
    {
        if(Slider)
        {
            GameManager.Instance.Despawn(Slider.transform);
            Slider = null;
        }
        PlayerController.Instance.OnChangeDetailLayer -= ChangeDetailLayer;
    }

    public void SetupSlider()
    {
        // The root child is searched for once and then reused; without one, the slider anchors to
        // this transform.
        if (!root)
            root = transform.FindDeepChild("root");
        if (!GameManager.Instance || !UIManager.Instance) return;
        if (!bHideSlider)
            Slider = UIManager.Instance.CreateSlider((root ? root : transform).position + SliderOffset);
        if (!Slider)
            return;

        Slider.SetScale(Vector3.Scale(Slider.transform.localScale, SliderScale));
        Slider.transform.SetSiblingIndex(0);
        Slider.SetBarColor(new Color(.94f, .94f, .62f));
        UpdateSlider();
    }
    
    public void FillEnergy()
    {
        if (this.energy == MaxEnergy)
            return;
        
        var diff = (MaxEnergy - this.energy);
        // Divides out the gain modifier that ModEnergy applies, so the net gain is exactly the
        // gap: with max 100, energy 40 and modifier 2, 60 / 2 = 30, then 30 * 2 = 60, landing on
        // 100.
        if (EnergyRcvSpdMod != 0) diff /= EnergyRcvSpdMod;
        
        RecoverEnergy(diff);
    }
    
    public void RecoverEnergy(float val, bool exceed = false)
    {
        if (val <= 0)
            Debug.LogWarning("invalid energy recover: " + val);

        ModEnergy(val, exceed);
    }
    
    public void CostEnergy(float val)
    {
        if (val <= 0)
            Debug.LogWarning("invalid energy cost");

        ModEnergy(-val);
        OnCostEnergy?.Invoke();
    }
    
    public void ModEnergy(float val, bool exceed = false)
    {
        // The pre-change value is saved before the enabled check and feeds the crossing tests
        // below.
        lastTimeModedEnergy = Energy;
        if (!enabled) return;
        if (Mathf.Approximately(val, 0)) return;
        
        if (val > 0)
            val *= EnergyRcvSpdMod;
        else
            val *= EnergyDecSpdMod;

        Energy += val;
        // Only gains are capped, and exceed skips the cap; an over-cap value therefore stays until
        // it is spent.
        if (val > 0 && Energy > MaxEnergy && !exceed)
            Energy = MaxEnergy;
        if (Energy < 0)
            Energy = 0;

        OnModEnergy?.Invoke();
        // Events fire only on a crossing: with energy 5, a cost of 10 clamps to 0 and fires
        // OnEnergyEmpty, but a further cost starting from 0 fires nothing.
        if (Energy <= 0 && lastTimeModedEnergy > 0)
        {
            OnEnergyEmpty?.Invoke();
            OnEnergyEmptyStatic?.Invoke(this);
        }
        if (Energy >= MaxEnergy && lastTimeModedEnergy < MaxEnergy)
        {
            OnEnergyFull?.Invoke();
        }
    }

    public void ModMaxEnergy(float offset)
    {
        MaxEnergy += offset;
        // Writes the field directly instead of going through the setter, so no slider refresh or
        // events follow when the cap drops below the current value.
        energy = Mathf.Min(MaxEnergy, energy);
    }

    private void Update()
    {
        if (bAutoRecover)
        {
            // A negative sum drains energy and is scaled by EnergyDecSpdMod instead.
            ModEnergy((EnergyRecoverSpeed + energyRcvOffset) * Time.deltaTime);
        }

        if (bHideInMax)
        {
            // At full or empty the slider is hidden, and the early return skips showing and moving
            // it.
            if (Energy >= MaxEnergy || Energy <= 0)
            {
                Slider?.gameObject.SetActive(false);
                return;
            }
        }

        Slider?.gameObject.SetActive(!bHideSlider);
        Slider?.UpdateSliderPos((root ? root : transform).position + SliderOffset);
    }

    public void UpdateSlider()
    {
        Slider?.SetVisible(true);
        // Hidden by the flag, when full with bHideInMax, or when the player's detail layer is
        // above hideByDetailLayer; otherwise the slider shows current over max.
        if (bHideSlider || (bHideInMax && Energy >= MaxEnergy) || PlayerController.detailLayer > hideByDetailLayer)
        {
            Slider?.SetVisible(false);
            return;
        }
        Slider?.UpdateSliderState(Energy, MaxEnergy);
    }

    private void ChangeDetailLayer(int detailLayer)
    {
        UpdateSlider();
    }
}
