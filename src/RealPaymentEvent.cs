/// <summary>
/// Fields describing one real-money purchase: currency, price, product and transaction.
/// </summary>
public class RealPaymentEvent {
    public string Currency;
    public float Price;
    public string ProductName;
    public string TransactionID;
    public int CoinPurchaseOrder;   // порядковый номер покупки
}
