/// <summary>
/// The colour of a ball, named like its material; None is the default and any other material.
/// </summary>
public enum ballType
{
    None,
    Yellow,
    Red,
    Green,
    Purple,
    Blue
}
