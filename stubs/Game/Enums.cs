// Stand-in for the host game: its enums (causes of death, weathers, camera shakes)
public enum CauseOfDeath
{
    Unknown,
    Bludgeoning,
    Strangulation,
    Suffocation,
    Mauling,
    Abandoned
}

public enum LevelWeatherType
{
    None = -1,
    Rainy,
    Foggy
}

public enum ScreenShakeType
{
    Small,
    Long
}
