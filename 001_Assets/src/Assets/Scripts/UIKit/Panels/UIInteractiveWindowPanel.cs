/*
 * A window-style panel that lists an interactable's options as rows under its third child. The
 * game is paused under the key "indiePanel" while the panel is open, and resumed on deactivation.
 * The panel registers with a blur command buffer while enabled. RefreshPanel rebuilds each row's
 * name, info and price. Clicking a row plays the selection animation, with flying cards for
 * CardGiving, then calls OnInteract and refreshes the panel for the same interactable.
 */
using System.Collections.Generic;
using Builtin.QueueTaskExecutor;
using DG.Tweening;
using MEC;
using Proxima.Traverser;
using Sirenix.Utilities;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

public class UIInteractiveWindowPanel : UIInteractivePanel
{
    public static string path = "Assets/Prefabs/UI/UIInteractiveWindowPanel.prefab";
    protected RectTransform contentRT;
    protected int activeCount;

    [SerializeField]
    private float pickCardDuration = 0.5f;

    private void OnEnable()
    {
        DualKawaseBlurCommandBuffer.Register(gameObject);
    }

    private void OnDisable()
    {
        DualKawaseBlurCommandBuffer.UnRegister(gameObject);
    }

    public override void OnActivate(params Object[] objs)
    {
        base.OnActivate(objs);

        // The pause key must match the one used in GameResume in OnDeactivateComplete.
        GameManager.Instance.GamePause("indiePanel");

        if (interactable is HomebaseRepairShop)
        {
            UIManager.Instance.UIMapPanel.SetActive(true);
        }
    }

    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();

        GameManager.Instance.GameResume(false, "indiePanel");

        // This stops MEC coroutines tagged with this panel's gameObject, and hides the coin panel
        // that RefreshPanel may have shown.
        Timing.KillCoroutines(gameObject);
        UIManager.Instance.UICoinPanel.SetActive(false);
    }

    public override void RefreshPanel(params Object[] objs)
    {
        if (objs.Length != 0)
        {
            interactable = objs[0] as Interactable;
        }

        var child = transform.GetChild(2);
        contentRT = child.GetComponent<RectTransform>();

        child.DeactivateAllChild();

        if (interactable == null || !interactable.gameObject.activeInHierarchy)
        {
            if (bActive)
            {
                SetActive(false);
            }

            return;
        }

        transform.GetChild(1).GetChild(0).GetComponent<Text>().text = interactable.GetName();

        activeCount = 0;
        for (int i = 0; i < interactable.GetBtnNum(); i++)
        {
            // Missing rows are cloned from row 0 into the same container. Row i therefore always
            // exists before it is accessed below.
            if (child.childCount < i + 1)
            {
                GameManager.Instance.Spawn(child.GetChild(0).gameObject, child);
            }

            // Rows are identified by their first child, which is the transform passed to every
            // interactable query. A row whose button is inactive is hidden and is not counted in
            // activeCount.
            if (!interactable.IsBtnActive(child.GetChild(i).GetChild(0)))
            {
                child.GetChild(i).gameObject.SetActive(false);
                continue;
            }

            child.GetChild(i).GetChild(0).GetComponent<PropBtn>().SetupBtn(interactable);
            child.GetChild(i).GetChild(0).gameObject.SetActive(true);
            child.GetChild(i).GetChild(1).gameObject.SetActive(false);
            child.GetChild(i).GetChild(2).GetChild(0).GetComponent<Text>().text =
                interactable.GetName(child.GetChild(i).GetChild(0));
            child.GetChild(i).GetChild(2).GetChild(1).GetComponent<Text>().text =
                interactable.GetInfo(child.GetChild(i).GetChild(0));
            child.GetChild(i).GetChild(2).GetChild(1).GetComponent<ScrollableText>().ScrollToTop();

            // Price 0 shows child 3 and hides the price button in child 4. A negative price is
            // shown with a plus sign, so -5 becomes "+5".
            int num = interactable.GetPrice(child.GetChild(i).GetChild(0));
            child.GetChild(i).GetChild(3).gameObject.SetActive(num == 0);
            if (num != 0)
            {
                UIManager.Instance.UICoinPanel.SetActive(true);
            }

            child.GetChild(i).GetChild(4).gameObject.SetActive(num != 0);
            child.GetChild(i).GetChild(4).GetChild(0).GetComponent<Text>().text =
                num < 0 ? "+" + (-num).ToString() : num.ToString();
            // The button can be pressed only when coins are at least the price. A negative price
            // always passes this check.
            child.GetChild(i).GetChild(4).GetComponent<Button>().interactable =
                PlayerController.Instance.Coin.Value >= num;

            child.GetChild(i).GetChild(5).gameObject.SetActive(false);

            child.GetChild(i).GetChild(6).gameObject.SetActive(false);


            child.GetChild(i).gameObject.SetActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(child.GetChild(i).GetComponent<RectTransform>());

            activeCount++;
        }
    }

    public void OnBtnClick(Transform btn)
    {
        if (isSelected)
        {
            return;
        }

        // The card effect is used only for CardGiving with a positive pickCardDuration. Otherwise
        // null is passed and the base class waits a plain interval instead. After the sequence
        // completes, OnInteract runs and the panel is refreshed.
        ShowSelectAnimation(btn.parent, interactable is CardGiving && pickCardDuration > 0 ? (seq, _) =>
        {
            List<Transform> cardList = new();
            var cardPrefab = btn.parent.GetComponentInChildren<BuildPrepBtn>(true);
            var prop = PropManager.GetProp((interactable as CardGiving).availCardList[0]);
            // One clone is made per prop.maxNum, using only the first card in availCardList. Each
            // clone starts i units to the left, then flies to 80% of the build panel's x and to
            // its y while shrinking to zero. With pickCardDuration 0.5, card i starts after 0.05 +
            // i*0.01s.
            for (var i = 0; i < prop.maxNum; i++)
            {
                var card = GameManager.Instance.Spawn(cardPrefab.gameObject, cardPrefab.transform.position,
                    transform.parent);
                card.GetComponent<BuildPrepBtn>().SetupBtn(prop.id);
                card.transform.position = cardPrefab.transform.position + Vector3.left * i;
                card.localScale = Vector2.one;
                card.DOMoveX(UIManager.Instance.UIBuildPanel.transform.position.x * 0.8f, pickCardDuration)
                    .SetId(transform).SetDelay(i * 0.01f + pickCardDuration * 0.1f).SetEase(Ease.OutSine)
                    .SetUpdate(true);
                card.DOMoveY(UIManager.Instance.UIBuildPanel.transform.position.y, pickCardDuration)
                    .SetId(transform).SetDelay(i * 0.01f + pickCardDuration * 0.1f).SetEase(Ease.InSine)
                    .SetUpdate(true);
                card.DOScale(Vector2.zero, pickCardDuration).SetId(transform).SetDelay(i * 0.01f +
                    pickCardDuration * 0.1f).SetEase(Ease.InSine).SetUpdate(true);
                card.gameObject.SetActive(true);

                cardList.Add(card);
            }

            // The wait is 10% longer than the flight. The clones' tweens, all given this transform
            // as their id, are then killed, and the clones are deactivated.
            seq.AppendInterval(pickCardDuration * 1.1f);
            seq.AppendCallback(() =>
            {
                transform.DOKill(false);
                cardList.ForEach(c => c.gameObject.SetActive(false));
            });
        } : null, () =>
        {
            interactable?.OnInteract(btn);
            RefreshPanel(interactable);
        });
    }
}
