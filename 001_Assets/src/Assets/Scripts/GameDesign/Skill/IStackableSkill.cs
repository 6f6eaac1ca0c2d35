// A skill that stores several charges: the skill button shows and spends the ready ones.
public interface IStackableSkill
{
    int GetReadyNum();
    int GetMaxReadyNum();
}
