using System;

namespace TeltaTo
{
	/// <summary>
	/// InviteContactForm for a phone number: the invitation goes by SMS.
	/// </summary>
	public class InviteSMSForm : InviteContactForm
	{
		public InviteSMSForm() : base(true)
		{
		}
	}
}
