// One condition of a requirement list, checked against the info of what asks (InteractEvent requirements).
public abstract class RequirementNode<T>
{
    public virtual bool IsSatisfied(T info)
    {
        return true;
    }
}
