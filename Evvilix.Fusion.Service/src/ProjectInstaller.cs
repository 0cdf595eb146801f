/*
 * Run by installation tools through RunInstaller. InitializeComponent registers the service, set
 * to run as LocalSystem.
 */
using System.Configuration.Install;

namespace Evvilix.Fusion.Service
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
