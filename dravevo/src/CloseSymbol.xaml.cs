using System.Windows.Controls;

namespace dravevo
{
    /// <summary>
    /// Liefert ein Schließsymbol.
    /// </summary>
    public partial class CloseSymbol : UserControl
    {
        //--------------------------------------------------------------------------
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public CloseSymbol()
        {
           // Creates rctFilterRegion from the XAML; the symbol has no content without this call.
           InitializeComponent();
        }
    }
}
