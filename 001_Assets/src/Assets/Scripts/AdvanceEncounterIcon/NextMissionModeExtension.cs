/*
 * Both checks pass once the story is passed early. Otherwise back-to-camp and choose-next each
 * need their own flag bit set in the mode.
 */
using MEC;

public static class NextMissionModeExtension
{
    public static bool CanBack(this NextMissionMode mode)
    {
        if (MissionStoryManager.IsStoryEarlyPassed(true))
        {
            return true;
        }
        return (mode & NextMissionMode.BackToCamp) != 0;
    }

    public static bool CanNext(this NextMissionMode mode)
    {
        if (MissionStoryManager.IsStoryEarlyPassed(true))
        {
            return true;
        }
        return (mode & NextMissionMode.ChooseNext) != 0;
    }
}
