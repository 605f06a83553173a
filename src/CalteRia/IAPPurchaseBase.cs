/*
 * Holds a purchasable item's name, type, identifier and bought flag, and defines virtual hooks for
 * buying, checking existing ownership and per-frame ticking. The base buy simply marks the item
 * bought, and the other two hooks do nothing, so subclasses supply platform behaviour.
 */
namespace CalteRia
{
    internal class IAPPurchaseBase
    {
        private IAPType iapType;
        private bool bought = false;
        private string name = "";
        private string id = "";

        public IAPPurchaseBase(string i_sName, IAPType i_iapType, string i_sIdentifier)
        {
            this.name = i_sName;
            iapType = i_iapType;
            this.id = i_sIdentifier;
        }

        public string ID
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public IAPType IAPType
        {
            get { return iapType; }
        }

        public bool Bought
        {
            get { return bought; }
            // Only code in this assembly can change ownership, such as the manager's ForceBuy or a
            // subclass's ownership check.
            internal set { bought = value; }
        }

        public virtual void RequestBuy()
        {
            this.Bought = true;
        }

        public virtual void TryAlreadyBought()
        {

        }

        public virtual void Tick()
        {

        }
    }
}
