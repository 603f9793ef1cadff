using Quatevia.ePOP3.Langue.Collections;
using Quatevia.ePOP3.Api;

namespace Quatevia.ePOP3.UI
{
	public partial class ConfigurationInterface
	{
	}
}
