/*
 * Turns a ListView into one-tap activation on Pocket PC and calls a supplied delegate when a
 * single selected item is activated. The three list handlers share the ignoreEvents flag. A key
 * press sets it, a selection change clears it, and an activation consumes it. So an activation
 * that follows a key press, or a repeat tap without a new selection, is skipped once.
 */
using System;
using System.Windows.Forms;

namespace Fenbelor.mobile
{
	/// <summary>
	/// Class that will handle some Stylus/ListView-related events that must
	/// behave in a certain way on Pocket PC
	/// </summary>
	internal class StylusEventHandler
	{
    private bool ignoreEvents;

		private HandleEvent		handler;
    private ListView listView;
    /// <summary>
    /// Shared by all instances and kept once detection succeeds, so later instances skip the
    /// platform check.
    /// </summary>
    private static bool isPPC;

    public StylusEventHandler(ListView listView,HandleEvent handler) 
		{
      this.listView = listView;
			this.handler = handler;
      if (isPPC || PlatformDetection.IsPocketPC()) {
        isPPC = true;
        listView.Activation = ItemActivation.OneClick;
        listView.ItemActivate += new EventHandler(listView_ItemActivate);
        listView.SelectedIndexChanged += new System.EventHandler(listView_SelectedIndexChanged);
        listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_KeyDown);
      }
		}

    private void listView_KeyDown(object sender, KeyEventArgs e) {
      ignoreEvents = true;
    }

    private void listView_SelectedIndexChanged(object sender, System.EventArgs e) {
      ignoreEvents = false;
    }

    private void listView_ItemActivate(object sender,EventArgs e) {
      // Consumes the flag. Only this one activation is skipped, and the next one goes through.
      if (ignoreEvents) {
        ignoreEvents = false;
        return;
      }
      if (listView.SelectedIndices.Count==1) {
        handler();
      }
      // Set after every activation that gets this far, so tapping the same item again does nothing
      // until the selection changes.
      ignoreEvents = true;
    }

		#region Delegates
		public delegate void HandleEvent();
		#endregion
	}
}
