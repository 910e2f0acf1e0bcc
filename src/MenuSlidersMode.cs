/// <summary>How many sliders a manipulation panel shows.</summary>
public enum MenuSlidersMode
{
    One,
    Two,
    Three
}
