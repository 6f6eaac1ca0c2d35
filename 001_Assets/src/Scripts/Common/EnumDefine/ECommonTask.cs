/// <summary>
/// Lists common tasks; its only member, Questionnaire, has value zero.
/// </summary>
public enum ECommonTask
{
    Questionnaire = 0,
}
