/*
 * Holds four menu lists as ClientLinkMenu arrays: main, learning, recommendation and invoice. Each
 * array is null until it is assigned. Setters keep the caller's array reference, so later changes
 * to its elements show through here.
 */
namespace CaltaVex.Models.Server.General
{
    public class ClientMenus
    {
        private ClientLinkMenu[] _main;
        private ClientLinkMenu[] _learning;
        private ClientLinkMenu[] _recommendation;
        private ClientLinkMenu[] _invoice;

        public ClientLinkMenu[] Main
        {
            get { return _main; }
            set
            {
                _main = value;
            }
        }
        public ClientLinkMenu[] Learning
        {
            get { return _learning; }
            set
            {
                _learning = value;
            }
        }
        public ClientLinkMenu[] Recommendation
        {
            get { return _recommendation; }
            set
            {
                _recommendation = value;
            }
        }
        public ClientLinkMenu[] Invoice
        {
            get { return _invoice; }
            set
            {
                _invoice = value;
            }
        }
    }
}
