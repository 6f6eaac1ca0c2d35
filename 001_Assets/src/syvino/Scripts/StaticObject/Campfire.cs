/// <summary>
/// An Interactable with no members of its own; all of its behaviour comes from the base class.
/// </summary>
public class Campfire: Interactable
{
    
}
