namespace Alvario.Modules.Payment
{
    /// <summary>
    /// Callback of the payment module without arguments.
    /// </summary>
    public delegate void PaymentCallback();
}
