/*
 * Shows a form for MySQL transfer parameters whose controls bind to the given IModel through
 * DataContext; the window contains no other logic.
 */
using System.Windows;
using Infrastructure.Services;

namespace ZENVOFEN.Windows
{
    public partial class MySQLEnterTransferParameters : WindowBase
    {
        IModel data;

        public MySQLEnterTransferParameters(IModel data)
        {
            InitializeComponent();
            this.data = data;
            this.DataContext = this.data;            
        }        
    }
}
