/*
 * Wraps a tracker for list display, with a settable selection flag and a flag telling whether the
 * facade has a last position for it, looked up on first read and then cached.
 */
using ValneTra.BusinessLayer;


namespace ValneTra.Droid.UserInterface.MiscUI
{
	public class TrackerListItem
	{
		readonly Tracker tracker;
		bool? doHavePosition;

		public TrackerListItem (Tracker tracker)
		{
			this.tracker = tracker;

		}

		public Tracker Tracker
		{
			get {
				return tracker; 
			}
		}

		public bool Selected
		{
			get; set;
		}

		public bool HavePosition
		{
			get { 
				if (!doHavePosition.HasValue)
					doHavePosition = (ValneTra.BusinessLayer.Facade.Instance.GetLastPosition (tracker.Id) != null);
				
				return doHavePosition.Value;
			}
		}


	}
}
