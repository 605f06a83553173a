using System;
using System.Collections.Generic;
using Steamworks;
namespace CalteRia.IAP
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1040:AvoidEmptyInterfaces", Justification="This class is referenced by the display extensions.")]
		public class InAppPurchaseManagerBase
		{
		#region Fields
		static InAppPurchaseManager singleton;
        /// <summary>
        /// The index in this list is the i_iapID used by Buy, ForceBuy and IsBought, so the order
        /// of AddIAP calls matters. An out-of-range id throws.
        /// </summary>
        internal System.Collections.Generic.List<IAPPurchase> iapPurchases = new System.Collections.Generic.List<IAPPurchase>();
		#endregion // Fields

		#region Properties

		public static InAppPurchaseManager Singleton
		{
			get
			{
				if (singleton == null)
				{
					// Always creates the derived InAppPurchaseManager, whichever class the
					// property is reached through.
					singleton = new InAppPurchaseManager();
				}
				return singleton;
			}
		}

		public virtual string Key
		{
			get
			{
				// Fixed key used when the derived manager cannot read a Steam persona name.
				return "9871236";
			}
		}
		#endregion // Properties

		#region IAP implementation

		/// <summary>
		/// Initialize.
		/// </summary>
		public virtual void Init()
		{
		}

		/// <summary>
		/// Init the IAPPurchase-list
		/// </summary>
		public virtual void AddIAP(string i_sName, IAPType i_iapType, string i_sIdentifier)
		{
			iapPurchases.Add(new IAPPurchase(i_sName, i_iapType, i_sIdentifier));
		}

		public void Buy(int i_iapID)
		{
			// Delegate the buy call to Steam. 
			iapPurchases[i_iapID].RequestBuy();
		}

		public void ForceBuy(int i_iapID)
		{
			// Sets ownership without asking Steam. A later ownership check overwrites it.
			iapPurchases[i_iapID].Bought = true;
		}

		/// <summary>
		/// Will read the bought status when a check comes in from steam. Until that moment the status will be default (false).
		/// </summary>
		/// <param name="i_iapID"></param>
		/// <returns></returns>
		public bool IsBought(int i_iapID)
		{
			return iapPurchases[i_iapID].Bought;
		}
		/// <summary>
		/// Uninit.
		/// </summary>
		public virtual void Uninit()
		{
		}
		#endregion in-app-purchase functions

		#region Tick

		public virtual void Tick()
		{
			// call tick on all purchases.
			foreach( IAPPurchase iap in iapPurchases )
			{
				iap.Tick();
			}
		}
		#endregion

	}
}
