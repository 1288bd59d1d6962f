using Dalledor.Soft.Kanba;

namespace Kanba
{
	public partial class App : System.Windows.Application
	{
	}
}
