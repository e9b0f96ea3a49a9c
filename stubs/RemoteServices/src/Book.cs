// Stands in for the payment gateways' ledgers: the transactions each stand-in approved, kept in
// memory, and the one rule they all approve or decline by.
namespace RemoteServices
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public sealed class Transaction
    {
        public string Id;
        public string Card;
        public decimal Authorized;
        public decimal Captured;
        public decimal Refunded;
        public bool Voided;
        public string AuthCode;
    }

    public static class Book
    {
        static readonly Dictionary<string, Transaction> transactions = new Dictionary<string, Transaction>();
        static readonly Dictionary<string, Dictionary<string, string>> vaults = new Dictionary<string, Dictionary<string, string>>();
        static int next = 100000;

        /// <summary>
        /// The decline rule: a charge is declined when the card number ends in 0002 (as the
        /// 4000000000000002 test card) or when the amount has 13 cents (e.g. 10.13). Else it is approved.
        /// </summary>
        public static bool Declines(string card, decimal amount)
        {
            return (card ?? string.Empty).Trim().EndsWith("0002") || decimal.Truncate(amount * 100) % 100 == 13;
        }

        public static string NewId(string prefix = "") => prefix + Interlocked.Increment(ref next);

        /// <summary>Authorizes (or with capture, charges) the amount; returns null when declined.</summary>
        public static Transaction Charge(string card, decimal amount, bool capture, string prefix = "")
        {
            if (Declines(card, amount) || amount <= 0)
            {
                return null;
            }
            Transaction t = new Transaction { Id = NewId(prefix), Card = card, Authorized = amount, Captured = capture ? amount : 0, AuthCode = "A" + (next % 100000).ToString("00000") };
            lock (transactions)
            {
                transactions[t.Id] = t;
            }
            return t;
        }

        /// <summary>The first transaction that matches, e.g. by approval code or card.</summary>
        public static Transaction Find(Predicate<Transaction> match)
        {
            lock (transactions)
            {
                foreach (Transaction t in transactions.Values)
                {
                    if (match(t)) return t;
                }
                return null;
            }
        }

        /// <summary>The transaction a reference names: its id, or the approval code handed out with it.</summary>
        public static Transaction Find(string id)
        {
            lock (transactions)
            {
                return id == null ? null : transactions.TryGetValue(id, out Transaction t) ? t : Find(x => x.AuthCode == id);
            }
        }

        /// <summary>Captures up to the authorized amount (0 or less captures all of it); the error, or null.</summary>
        public static string Capture(string id, decimal amount)
        {
            Transaction t = Find(id);
            if (t == null) return "unknown transaction";
            id = t.Id;
            lock (t)
            {
                if (t.Voided) return "transaction voided";
                if (t.Captured > 0) return "already captured";
                if (amount > t.Authorized) return "amount exceeds authorization";
                t.Captured = amount <= 0 ? t.Authorized : amount;
                return null;
            }
        }

        /// <summary>Refunds up to the captured amount not yet refunded (0 or less refunds the rest); the error, or null.</summary>
        public static string Refund(string id, decimal amount)
        {
            Transaction t = Find(id);
            if (t == null) return "unknown transaction";
            id = t.Id;
            lock (t)
            {
                if (t.Voided) return "transaction voided";
                if (t.Captured == 0) return "transaction not captured";
                decimal rest = t.Captured - t.Refunded;
                if (rest <= 0) return "transaction already refunded";
                if (amount > rest) return "amount exceeds captured amount";
                t.Refunded += amount <= 0 ? rest : amount;
                return null;
            }
        }

        public static string Void(string id)
        {
            Transaction t = Find(id);
            if (t == null) return "unknown transaction";
            id = t.Id;
            lock (t)
            {
                if (t.Voided) return "already voided";
                if (t.Refunded > 0) return "transaction refunded";
                t.Voided = true;
                return null;
            }
        }

        /// <summary>A stored card (customer vault): saves the card under a new or given id.</summary>
        public static string Store(string id, string card)
        {
            lock (vaults)
            {
                id = id ?? NewId("V");
                vaults[id] = new Dictionary<string, string> { { "card", card } };
                return id;
            }
        }

        public static string Stored(string id)
        {
            lock (vaults)
            {
                return id != null && vaults.TryGetValue(id, out var v) ? v["card"] : null;
            }
        }

        public static bool Forget(string id)
        {
            lock (vaults)
            {
                return id != null && vaults.Remove(id);
            }
        }

        public static decimal Amount(string text)
        {
            return decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal d) ? d : 0m;
        }
    }
}
