namespace Quatevia.ePOP3.UI
{
	public partial class ConfigurationInterface
	{
	}
}
