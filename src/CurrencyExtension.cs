// ReSharper disable once CheckNamespace
public static class CurrencyExtension {
    /// <summary>
    /// Name of the user interface icon of a currency (<see cref="Sprites"/>).
    /// </summary>
    public static string ToStringExtra(this Currencies currency) {
        switch (currency) {
            case Currencies.SoftCurrency:
                return nameof(Sprites.UiCurrencyGold);
            case Currencies.HardCurrency:
                return nameof(Sprites.UiCurrencyDiamond);
            default:
                return currency.ToString();
        }
    }
}
