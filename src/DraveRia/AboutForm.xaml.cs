using System.Reflection;
using System.Windows;

namespace DraveRia
{
    /// <summary>
    /// The product's name and the program's version.
    /// </summary>
    public partial class AboutForm : Window
    {
        public AboutForm()
        {
            InitializeComponent();
            lbProductName.Content = CustomerInfo.m_NssProductionName;
            lbVersion.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
