/*
 * Defines the star requirements for a tower-defense mission, each a StarRequirement subclass with
 * three overrides. IsSatisfy compares a live count from the scene manager, the player or the skill
 * manager against a threshold, and most of them also require the current mission to be passed.
 * GetInfo fills that threshold into a localized template. GetProgress puts the current value and
 * the target into the base class's defaultStyle format. The classes keep no state apart from their
 * serialized thresholds and read every live value through the singletons at call time.
 */
using System;
using System.Linq;
using static Events;
using GameLogic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Assertions;

public class BattleCoinLeftStarRequirement : StarRequirement {
    public int coinRemain;

    public override bool IsSatisfy() {
        // Returns false when no tower-defense scene manager is present, so the star check does not
        // throw outside a battle.
        if (!GameManager.Instance.SceneManager_TD) return false;
        // Both conditions must hold: with coinRemain 100, a passed mission and 120 coins gives
        // true, while 99 coins fails.
        return GameManager.Instance.SceneManager_TD.currentMission.bPassed &&
               PlayerController.Instance.Coin.Value >= coinRemain;
    }

    public override string GetInfo() {
        return String.Format(LocalizationManager.GetTranslation("Advance/StarRequire/BattleCoinLeft"), coinRemain);
    }

    public override string GetProgress() {
        // Current coins come first and the target second, the order the defaultStyle format
        // receives them in.
        return String.Format(defaultStyle, PlayerController.Instance.Coin.Value, coinRemain);
    }
}

public class ContinueWaveStarRequirement : StarRequirement {
    public int continueWave;

    public override bool IsSatisfy() {
        if (!GameManager.Instance.SceneManager_TD) return false;
        // MaxContinueWave is compared with ">=", so reaching exactly continueWave is enough.
        return GameManager.Instance.SceneManager_TD.currentMission.bPassed &&
               GameManager.Instance.SceneManager_TD.MaxContinueWave >= continueWave;
    }

    public override string GetInfo() {
        return String.Format(LocalizationManager.GetTranslation("Advance/StarRequire/ContinueWave"),
            continueWave);
    }

    public override string GetProgress() {
        return String.Format(defaultStyle, GameManager.Instance.SceneManager_TD.MaxContinueWave, continueWave);
    }
}

public class InstallationUseRequirement : StarRequirement {
    public int installationUse;

    public override bool IsSatisfy() {
        if (!GameManager.Instance.SceneManager_TD) return false;
        return GameManager.Instance.SceneManager_TD.currentMission.bPassed &&
               GameManager.Instance.SceneManager_TD.InstallationUseDict.Values.Sum() >= installationUse;
    }

    public override string GetInfo() {
        return String.Format(LocalizationManager.GetTranslation("Advance/StarRequire/InstallationUse"),
            installationUse);
    }

    public override string GetProgress() {
        return String.Format(defaultStyle, GameManager.Instance.SceneManager_TD.InstallationUseDict.Values.Sum(),
            installationUse);
    }
}

public class CoinUseRequirement : StarRequirement {
    public int coinUse;

    public override bool IsSatisfy() {
        if (!GameManager.Instance.SceneManager_TD) return false;
        return GameManager.Instance.SceneManager_TD.currentMission.bPassed &&
               GameManager.Instance.SceneManager_TD.TotalUseCoin.Value >= coinUse;
    }

    public override string GetInfo() {
        return String.Format(LocalizationManager.GetTranslation("Advance/StarRequire/CoinUse"), coinUse);
    }

    public override string GetProgress() {
        return String.Format(defaultStyle, GameManager.Instance.SceneManager_TD.TotalUseCoin.Value, coinUse);
    }
}

public class PathLengthRequirement : StarRequirement {
    public float length;

    public override bool IsSatisfy() {
        if (!GameManager.Instance.SceneManager_TD) return false;
        return GameManager.Instance.SceneManager_TD.currentMission.bPassed &&
               GameManager.Instance.SceneManager_TD.MaxPathLength >= length;
    }

    public override string GetInfo() {
        return String.Format(LocalizationManager.GetTranslation("Advance/StarRequire/PathLength"), length);
    }

    public override string GetProgress() {
        // The current length is truncated to int only for display, while IsSatisfy compares the
        // float: 9.7 shows as 9 and does not meet a target of 10.
        return String.Format(defaultStyle, (int)GameManager.Instance.SceneManager_TD.MaxPathLength, length);
    }
}

public class PlaceBdNumRequirement : StarRequirement {
    public int bdNum;

    public override bool IsSatisfy() {
        if (!GameManager.Instance.SceneManager_TD) return false;
        // Unlike most requirements here, this one does not check bPassed, so it can be met before
        // the mission ends.
        return GameManager.Instance.SceneManager_TD.TotalPlacedBdNum.Value >= bdNum;
    }

    public override string GetInfo() {
        return String.Format(LocalizationManager.GetTranslation("Advance/StarRequire/PlaceBdNum"), bdNum);
    }

    public override string GetProgress() {
        return String.Format(defaultStyle, GameManager.Instance.SceneManager_TD.TotalPlacedBdNum, bdNum);
    }
}

public class SkillUseRequirement : StarRequirement {
    public int useNum;

    public override bool IsSatisfy() {
        // Guards on the skill manager instead of the scene manager, and it does not check bPassed
        // either.
        if (!SkillManager.Instance) return false;
        // Counts are summed over every skill, so uses of any skill add up toward useNum.
        return SkillManager.Instance.skillUseCount.Values.Sum() >= useNum;
    }

    public override string GetInfo() {
        return String.Format(LocalizationManager.GetTranslation("Advance/StarRequire/SkillUseNum"), useNum);
    }

    public override string GetProgress() {
        return String.Format(defaultStyle, SkillManager.Instance.skillUseCount.Values.Sum(), useNum);
    }
}

public class ConnectBeginEndRequirement : StarRequirement {
    /// <summary>
    /// Fixed progress texts, because this requirement is either met or not.
    /// </summary>
    private static string _finish = "1/1";
    private static string _undone = "0/1";

    public override bool IsSatisfy() {
        if (!GameManager.Instance.SceneManager_TD) return false;
        // Needs a passed mission with fewer waves cleared than it has: with 10 total waves,
        // passing after 7 cleared gives true, but clearing all 10 gives false.
        return GameManager.Instance.SceneManager_TD.currentMission.bPassed &&
               WaveManager.Instance.ClearedWaveCount < GameManager.Instance.SceneManager_TD.currentMission.TotalWaveCount;
    }

    public override string GetInfo() {
        // This generic text is kept only when there is no scene manager. Otherwise the stage picks
        // the skill name: sea uses ps_lightningRod, desert uses ps_windShield, and every other
        // stage uses ps_torch.
        var skillStr = LocalizationManager.GetTranslation("UI/Mission/Skill");
        if (GameManager.Instance.SceneManager_TD) {
            if (GameManager.Instance.SceneManager_TD.thisStage == EStage.sea) {
                skillStr = SkillManager.Instance.SkillDict[ESkillId.ps_lightningRod].GetTranslatedName();
            } else if (GameManager.Instance.SceneManager_TD.thisStage == EStage.desert) {
                skillStr = SkillManager.Instance.SkillDict[ESkillId.ps_windShield].GetTranslatedName();
            } else {
                skillStr = SkillManager.Instance.SkillDict[ESkillId.ps_torch].GetTranslatedName();
            }
        }

        return String.Format(LocalizationManager.GetTranslation("Advance/StarRequire/ConnectBeginEnd"), skillStr);
    }

    public override string GetProgress() {
        // Progress is derived from IsSatisfy, so it reads "0/1" until the condition holds and
        // "1/1" after.
        if (!IsSatisfy()) {
            return _undone;
        }

        return _finish;
    }
}
