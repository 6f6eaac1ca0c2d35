// Localization term categories: the name is the first part of an I2 term ("Prop/..", "Skill/..").
public enum ETranslateType
{
    Prop, PropName, PropInfo, PropInfoSim, PropInteractiveName, PropInteractiveInfo,
    Tutorial, TutorialOne, Dialogue, Cutscene, InteractEvent,
    Task, TaskName, TaskInfo, TaskTargetInfo, DailyTask, DailyTaskName, DailyTaskInfo, Achievement,
    ETeamId, EStage, EScene, ECardTag,
    Skill, SkillName, SkillInfo, SkillUgName, SkillUgInfo,
    Buff, BuffName, BuffInfo,
    PlayerUpgrade, InstallationUpgrade, SceneUnlockInfo,
}
