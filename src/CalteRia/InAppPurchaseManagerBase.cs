/*
 * Keeps the ordered list of purchases and exposes them by index, with a lazily created singleton
 * that is always the Steam-backed derived manager. Indices follow the order of AddIAP calls. Buy,
 * ForceBuy and IsBought throw ArgumentOutOfRangeException for an index outside the list.
 */
using System.Collections.Generic;

namespace CalteRia
{
    public class InAppPurchaseManagerBase
    {
        private static InAppPurchaseManager singleton = null;

        internal List<IAPPurchase> iapPurchases = new List<IAPPurchase>();

        public static InAppPurchaseManager Singleton
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new InAppPurchaseManager();
                }
                return singleton;
            }
        }

        public virtual string Key
        {
            get { return "9871236"; }
        }

        public virtual void Init()
        {

        }

        public virtual void AddIAP(string i_sName, IAPType i_iapType, string i_sIdentifier)
        {
            iapPurchases.Add(new IAPPurchase(i_sName, i_iapType, i_sIdentifier));
        }

        public void Buy(int i_iapID)
        {
            iapPurchases[i_iapID].RequestBuy();
        }

        public void ForceBuy(int i_iapID)
        {
            // Sets ownership directly and skips RequestBuy, which does nothing for Steam-backed
            // purchases.
            iapPurchases[i_iapID].Bought = true;
        }

        public bool IsBought(int i_iapID)
        {
            return iapPurchases[i_iapID].Bought;
        }
        
        public virtual void Uninit()
        {

        }

        public virtual void Tick()
        {
            // Forwards the tick to every purchase; the derived manager calls this before its
            // ownership refresh.
            foreach (IAPPurchase iap in iapPurchases)
            {
                iap.Tick();
            }
        }
    }
}
