using System;
using System.Collections;
using System.Windows.Forms;
using TeltaTo.X_CAM_service;

namespace TeltaTo
{
	// SKELETON: to be written.
	public class BroadcasterView : Form { }
}
