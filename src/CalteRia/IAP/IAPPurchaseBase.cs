using Steamworks;
namespace CalteRia.IAP
{
	/// <summary>
	/// In app purchase helper.
	/// 
	/// Is the purchase bought or not.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1040:AvoidEmptyInterfaces", Justification="This class is referenced by the display extensions.")]
	internal class IAPPurchaseBase
	{
		/// <summary>
		/// Bought starts false. It changes through RequestBuy, TryAlreadyBought or the manager's
		/// ForceBuy.
		/// </summary>
		string name = "";
		string id = "";
		IAPType iapType;
		bool bought = false;

		public IAPPurchaseBase(string i_sName, IAPType i_iapType, string i_sIdentifier)
		{
			this.name = i_sName;
			this.iapType = i_iapType;
			this.id = i_sIdentifier;
		}
			
		public string ID
		{
			get
			{
				return id;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}
		
		public IAPType IAPType
		{
			get
			{
				return iapType;
			}
		}
		
		public bool Bought { get { return bought; } internal set { bought = value; } }
		#region in-app-purchase functions: purchase, restore
		
		/// <summary>
		/// This base version marks the item owned at once without asking any store. IAPPurchase
		/// overrides it to do nothing.
		/// </summary>
		public virtual void RequestBuy()
		{
			Bought = true;
		}
		
		/// <summary>
		/// Will try to fetch the isBought based on a steam feature specific to that purpose.
		/// If that is successful, we dont have to restore separately and can get the bought value directly.
		/// </summary>
		public virtual void TryAlreadyBought()
		{
		}
		#endregion in-app-purchase functions

		#region Tick
		public virtual void Tick()
		{
		}
		#endregion // Tick
	}
}
