// Stand-in for the Dejavoo SPIn cloud REST API and its terminal: keeps transactions in memory.
using Microsoft.Extensions.Options;

namespace SpinServer;

// Settings (section "Spin"): the terminals served, the card the terminal reads, the non-cash fee percent,
// the tip percent the cardholder enters on the terminal when the Sale carries no TipAmount.
public class SpinSettings
{
    public List<TerminalKey> Terminals { get; set; } = [];
    public CardData Card { get; set; } = new();
    public decimal FeePercent { get; set; }
    public decimal TipPercent { get; set; }
}

public class TerminalKey
{
    public string Tpn { get; set; } = "";
    public string Authkey { get; set; } = "";
}

// One request type for all endpoints; MerchantNumber and SPInProxyTimeout are accepted and ignored.
public class SpinRequest
{
    public string? Tpn { get; init; }
    public string? Authkey { get; init; }
    public decimal Amount { get; init; }
    public decimal? TipAmount { get; init; }
    public string? PaymentType { get; init; }
    public string? ReferenceId { get; init; }
    public string? InvoiceNumber { get; init; }
    public int TransactionFromIndex { get; init; }
    public int TransactionToIndex { get; init; }
    public string? SettlementType { get; init; }
}

public class CardData
{
    public string? CardType { get; set; }
    public string? EntryType { get; set; }
    public string? Last4 { get; set; }
    public string? First4 { get; set; }
    public string? BIN { get; set; }
    public string? Name { get; set; }
}

public record GeneralResponse(string HostResponseCode, string HostResponseMessage, string ResultCode,
    string StatusCode, string Message, string DetailedMessage);

public record Amounts(decimal TotalAmount, decimal Amount, decimal TipAmount, decimal FeeAmount, decimal TaxAmount);

public record PaymentResponse
{
    public GeneralResponse? GeneralResponse { get; init; }
    public string? PaymentType { get; init; }
    public string? TransactionType { get; init; }
    public Amounts? Amounts { get; init; }
    public string? AuthCode { get; init; }
    public string? ReferenceId { get; init; }
    public string? InvoiceNumber { get; init; }
    public string? BatchNumber { get; init; }
    public string? TransactionNumber { get; init; }
    public CardData? CardData { get; init; }
}

public record StatusListResponse(List<PaymentResponse> Transactions, GeneralResponse GeneralResponse);

public record SettleDetail(string PaymentType, string BatchNumber, int TransactionCount, decimal TotalAmount);

public record SettleResponse(GeneralResponse GeneralResponse, List<SettleDetail> SettleDetails);

public class Terminals(IOptions<SpinSettings> options)
{
    // Per TPN: the open batch number, the last transaction number and all transactions in order.
    class State
    {
        public int Batch = 1, LastTransaction;
        public List<PaymentResponse> Transactions = [];
        public IEnumerable<PaymentResponse> OpenBatch => Transactions.Where(t => t.BatchNumber == Batch.ToString());
    }

    readonly SpinSettings _settings = options.Value;
    readonly Dictionary<string, State> _states = [];
    readonly Lock _lock = new();

    static GeneralResponse General(string result, string status, string message, string detail) =>
        result == "0" ? new("00", "APPROVAL", result, status, message, detail) : new("", "", result, status, message, detail);
    static readonly GeneralResponse Approved = General("0", "0000", "Approved", "Approved");
    static GeneralResponse Declined(string detail) => General("1", "1015", "Declined", detail);
    static GeneralResponse NotFound(string detail) => General("1", "1001", "Not found", detail);

    static PaymentResponse Error(SpinRequest r, string? type, GeneralResponse g) => new()
    {
        GeneralResponse = g, PaymentType = r.PaymentType, TransactionType = type,
        ReferenceId = r.ReferenceId, InvoiceNumber = r.InvoiceNumber,
    };

    static Amounts Sum(decimal amount, decimal tip, decimal fee) => new(amount + tip + fee, amount, tip, fee, 0m);

    /// <summary>
    /// The code is drawn at random here, while a real terminal returns the authorization code
    /// issued by the card host.
    /// </summary>
    static string NewAuthCode() => new(Random.Shared.GetItems("0123456789ABCDEFGHJKLMNPQRSTUVWXYZ".AsSpan(), 6));

    // Checks Tpn and Authkey, then runs the action on that terminal's state under the lock.
    T With<T>(SpinRequest r, Func<State, T> action, Func<GeneralResponse, T> refuse)
    {
        if (!_settings.Terminals.Any(t => t.Tpn == r.Tpn && t.Authkey == r.Authkey))
            return refuse(General("2", "1015", "Declined", "Invalid Tpn or Authkey"));
        lock (_lock)
        {
            if (!_states.TryGetValue(r.Tpn!, out var state))
                _states[r.Tpn!] = state = new State();
            return action(state);
        }
    }

    static decimal Percent(decimal amount, decimal percent) => Math.Round(amount * percent / 100m, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Any request that passes the checks in Pay is approved here without asking a card host, so a
    /// Sale is never declined for the card itself, as a real one can be.
    /// </summary>
    public PaymentResponse Sale(SpinRequest r) =>
        Pay(r, "Sale", r.TipAmount ?? Percent(r.Amount, _settings.TipPercent), Percent(r.Amount, _settings.FeePercent));

    public PaymentResponse Return(SpinRequest r) => Pay(r, "Return", 0m, 0m);

    PaymentResponse Pay(SpinRequest r, string type, decimal tip, decimal fee) => With(r, state =>
    {
        if (r.Amount <= 0 || tip < 0 || string.IsNullOrWhiteSpace(r.ReferenceId))
            return Error(r, type, Declined("Invalid Amount, TipAmount or ReferenceId"));
        if (state.OpenBatch.Any(t => t.ReferenceId == r.ReferenceId))
            return Error(r, type, General("1", "1011", "Duplicate Reference Id", "Duplicate Reference Id"));
        // Every transaction carries the card fixed in settings, while a real terminal reports the
        // card that was presented.
        var transaction = new PaymentResponse
        {
            GeneralResponse = Approved,
            PaymentType = r.PaymentType ?? "Credit",
            TransactionType = type,
            Amounts = Sum(r.Amount, tip, fee),
            AuthCode = NewAuthCode(),
            ReferenceId = r.ReferenceId,
            InvoiceNumber = r.InvoiceNumber,
            BatchNumber = state.Batch.ToString(),
            TransactionNumber = (++state.LastTransaction).ToString(),
            CardData = _settings.Card,
        };
        state.Transactions.Add(transaction);
        return transaction;
    }, g => Error(r, type, g));

    // Sets the tip of a sale in the open batch; the answer is the sale with its new amounts.
    public PaymentResponse TipAdjust(SpinRequest r) => With(r, state =>
    {
        var i = state.Transactions.FindLastIndex(t => t.TransactionType == "Sale" && t.ReferenceId == r.ReferenceId
            && t.BatchNumber == state.Batch.ToString());
        if (i < 0)
            return Error(r, "TipAdjust", NotFound("Transaction not found in the open batch"));
        var tip = r.TipAmount ?? 0m;
        if (tip < 0)
            return Error(r, "TipAdjust", Declined("Invalid TipAmount"));
        var sale = state.Transactions[i];
        return state.Transactions[i] = sale with { Amounts = Sum(sale.Amounts!.Amount, tip, sale.Amounts.FeeAmount) };
    }, g => Error(r, "TipAdjust", g));

    public PaymentResponse Status(SpinRequest r) => With(r,
        state => state.Transactions.FindLast(t => t.ReferenceId == r.ReferenceId) ?? Error(r, null, NotFound("Transaction not found")),
        g => Error(r, null, g));

    // TransactionFromIndex..TransactionToIndex, 1-based and inclusive, over the terminal's transactions in order.
    public StatusListResponse StatusList(SpinRequest r) => With(r, state =>
    {
        var from = Math.Max(r.TransactionFromIndex, 1);
        var count = Math.Max(r.TransactionToIndex - from + 1, 0);
        return new StatusListResponse(state.Transactions.Skip(from - 1).Take(count).ToList(), Approved);
    }, g => new StatusListResponse([], g));

    // Closes the open batch; the next transaction goes to the next batch (an empty batch stays open).
    public SettleResponse Settle(SpinRequest r) => With(r, state =>
    {
        var batch = state.OpenBatch.ToList();
        var total = batch.Sum(t => t.TransactionType == "Return" ? -t.Amounts!.TotalAmount : t.Amounts!.TotalAmount);
        var detail = new SettleDetail("Credit", state.Batch.ToString(), batch.Count, total);
        if (batch.Count > 0)
            state.Batch++;
        return new SettleResponse(Approved, [detail]);
    }, g => new SettleResponse(g, []));
}
