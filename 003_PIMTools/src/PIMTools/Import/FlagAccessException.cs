/*
 * Access error for a user lacking a flag, naming the flag's description.
 */
using de.BrileTia.Core;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.Import
{
	class FlagAccessException : AccessException
	{
		public FlagAccessException(User user, UserAccessFlags flag) : base(user, "Zugriffa fehlt auf " + flag.GetDescription())
		{
		}
	}
}
