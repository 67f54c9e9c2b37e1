using System.Configuration.Install;

namespace Sfrep.Install
{
	/// <summary>
	/// An install step that cannot go on; the setup shows its message and rolls back.
	/// </summary>
	public class SfrepInstallException : InstallException
	{
		public SfrepInstallException(string message) : base(message)
		{
		}
	}
}
