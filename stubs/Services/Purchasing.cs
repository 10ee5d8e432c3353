// Billing stand-in (not a store): the store controller gives the prices the host configures, a
// frame after start. It answers unpaid: no purchase completes and nothing is granted.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        public string localizedPriceString;
    }

    public class Product
    {
        public string definitionId;
        public ProductMetadata metadata = new ProductMetadata();
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definitionId == id); }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
    }

    internal class StoreController : IStoreController
    {
        public ProductCollection products { get; } = new ProductCollection();
    }
}

public class IapManager : MonoBehaviour
{
    public static IapManager Instance;

    public IStoreController m_StoreController;
    public List<string> productIds;
    public List<string> prices;
    public UnityEvent onInitialized;

    void Awake() { Instance = this; }

    /// <summary>The store answers a frame after start.</summary>
    void Update()
    {
        if (m_StoreController != null) return;
        var controller = new StoreController();
        for (int i = 0; i < productIds.Count; i++)
        {
            controller.products.all.Add(new Product { definitionId = productIds[i], metadata = { localizedPriceString = prices[i] } });
        }
        m_StoreController = controller;
        onInitialized.Invoke();
    }

    public void PurchaseItem(string productId)
    {
        Debug.Log("Purchase of " + productId + " not completed: the billing stand-in takes no payment");
    }
}
