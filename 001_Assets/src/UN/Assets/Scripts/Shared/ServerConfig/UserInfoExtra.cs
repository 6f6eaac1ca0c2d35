/// <summary>
/// Maps ECommonTask.Questionnaire to 100 in one shared, mutable static dictionary.
/// </summary>
public static class ECommonTaskConfig
{
    public static System.Collections.Generic.Dictionary<ECommonTask, int> configs = new System.Collections.Generic.Dictionary<ECommonTask, int>()
    {
        {ECommonTask.Questionnaire,100}
    };
}
