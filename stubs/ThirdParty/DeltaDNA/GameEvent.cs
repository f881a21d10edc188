// Stand-in for the deltaDNA event types (not their code): plain holders of an event's name and parameters.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class GameEvent
    {
        public string Name { get; }

        /// <summary>Parameters by name; adding a name again replaces its value.</summary>
        public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

        public GameEvent(string name)
        {
            Name = name;
        }

        public GameEvent AddParam(string key, object value)
        {
            Parameters[key] = value;
            return this;
        }
    }

    /// <summary>The "transaction" event with its four standard parameters.</summary>
    public class Transaction : GameEvent
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent)
            : base("transaction")
        {
            AddParam("transactionName", name);
            AddParam("transactionType", type);
            AddParam("productsReceived", productsReceived);
            AddParam("productsSpent", productsSpent);
        }
    }

    /// <summary>What a transaction gives or takes: virtual currencies, items, and at most one real currency.</summary>
    public class Product
    {
        public class Entry
        {
            public string Name;
            public string Type;
            public int Amount;
        }

        public readonly List<Entry> VirtualCurrencies = new List<Entry>();
        public readonly List<Entry> Items = new List<Entry>();
        public string RealCurrencyType { get; private set; }
        public int RealCurrencyAmount { get; private set; }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            VirtualCurrencies.Add(new Entry { Name = name, Type = type, Amount = amount });
            return this;
        }

        public Product AddItem(string name, string type, int amount)
        {
            Items.Add(new Entry { Name = name, Type = type, Amount = amount });
            return this;
        }

        public Product SetRealCurrency(string type, int amount)
        {
            RealCurrencyType = type;
            RealCurrencyAmount = amount;
            return this;
        }
    }
}
