using System;
using Steamworks;
namespace CalteRia.IAP
{
	/// <summary>
	/// Steam implementation of an in app purchase, backed by an app id.
	/// </summary>
	internal class IAPPurchase : IAPPurchaseBase
	{
		AppId_t _iapID;

		public IAPPurchase(string i_sName, IAPType i_iapType, string i_sIdentifier)
			: base(i_sName, i_iapType, i_sIdentifier)
		{
			// The identifier must be a decimal app id, or Convert.ToUInt32 throws.
			_iapID = new AppId_t(Convert.ToUInt32(i_sIdentifier));
		}

		/// <summary>Opens the item's store page; ownership is read back from Steam afterwards.</summary>
		public override void RequestBuy()
		{
			SteamHelper.ShowStoreApp(_iapID);
		}

		public override void TryAlreadyBought()
		{
			// Ownership comes from Steam's subscription check for that app id.
			Bought = SteamApps.BIsSubscribedApp(_iapID);
		}
	}
}
