using System.Windows;

namespace MFTSoftware
{
    public partial class App : Application
    {
    }
}
