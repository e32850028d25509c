using System;
using System.Collections;
using System.Windows.Forms;
using TeltaTo.X_CAM_service;

namespace TeltaTo
{
	// SKELETON: to be written.
	public class FileView : Form { public FileView(ArrayList items, bool own) { } }
}
