/// <summary>
/// Names of the colours set up in the ColourReference inspector.
/// </summary>
public enum ColourEnum
{
    BrownColourText,
    LightColourText,
    SecondLightColourText,
    PinkColourText,
    YellowAccentColour,
    UnaffordableRed,
    HeartPink,
    CompleteBar,
    IncompleteBar,
    ChestItemHighlight,
    CommonRarity,
    UncommonRarity,
    RareRarity,
    EpicRarity,
    LegendaryRarity
}
