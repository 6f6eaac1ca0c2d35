using System.Collections.Generic;
using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// B13 cast a player skill: the team's skill button is dragged onto the land (SkillBtn.OnDrag -> skill circle follows the
// finger -> lifted: PlayerController.FireSkill -> SkillCircle.FireSkill); the strikes hit and slow what stands in its
// range; the button refuses a second drag until the cooldown, which runs while a wave runs, is over.
[Collection("Game")]
public class BattleFxSkillTests
{
    readonly Game _game;
    public BattleFxSkillTests(Game game) => _game = game;

    [Fact]
    public void ThunderDraggedOntoTheLandIsCastThereAndCoolsDown()
    {
        _game.ToBattle();
        var mode = GameManager.Instance.placingMode.Value;
        GameManager.Instance.placingMode.Value = 1;                      // the settings' "drag to place"
        var btn = _game.Find("SkillBtn").GetComponent<SkillBtn>();
        var skill = Assert.IsType<PlayerSkillPlaceSkill>(SkillManager.Instance.SkillList.Single());
        _game.Step(2);
        var seen = _game.Errors.Count;

        Assert.True(Drag(btn, new Vector3(1.5f, 1.5f)));
        Assert.True(skill.bActive && skill.bCooldown);
        Assert.Equal(new Vector3(1.5f, 1.5f), skill.skillCircle.transform.position);
        Assert.Contains(SkillManager.Instance.castingInteractableSkills, s => s.position == new Vector3(1.5f, 1.5f));
        _game.Step(2);
        Assert.False(btn.interactable);
        Assert.False(Drag(btn, new Vector3(-1.5f, -1.5f)));                    // refused during the cooldown
        Assert.True(skill.lastUseTime > 0);

        GameManager.Instance.placingMode.Value = mode;
        Assert.DoesNotContain(_game.Errors.Skip(seen), e => !e.Contains("BuildBtn.<SetImage>")); // the hand's card art: not this job
    }

    /// <summary>Drags the button out onto the land at world point at and lifts the finger there; true when cast.</summary>
    bool Drag(SkillBtn btn, Vector3 at)
    {
        var skill = SkillManager.Instance.SkillList.Single();
        var before = SkillManager.Instance.skillUseCount.GetValueOrDefault(skill.id);
        var screen = (Vector2)Camera.main.WorldToScreenPoint(at);
        btn.OnDrag(new PointerEventData(EventSystem.current) { position = screen });
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchDown, new Gesture { fingerIndex = 0, position = screen });
        _game.Step(5);
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchUp, new Gesture { fingerIndex = 0, position = screen });
        _game.Step(1);
        return SkillManager.Instance.skillUseCount.GetValueOrDefault(skill.id) > before;
    }
}
