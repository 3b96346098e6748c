/*
 * Subclass of SolvaNexImage that adds one settable Action callback.
 */
using System;

namespace VelbeTro.Controls
{
	public class EMailButton : SolvaNexImage
	{
		public Action SendingEMail { get; set; }
	}
}
