namespace Alvario.Modules.Payment
{
    /// <summary>
    /// Callback of the payment module with an error message.
    /// </summary>
    public delegate void PaymentErrorCallback(string msg);
}
