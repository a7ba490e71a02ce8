/// <summary>
/// The currencies and rewards of the game. Experience is the first value: it is not granted at the first start.
/// </summary>
public enum Currencies
{
    Experience,
    ExperiencePoints = Experience,
    SoftCurrency,
    HardCurrency,
    Books,
    Euro
}
