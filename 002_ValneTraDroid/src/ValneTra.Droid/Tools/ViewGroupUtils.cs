/*
 * Detaches views from their parent layout and swaps a new view into the exact child slot of one it
 * replaces.
 */
using Android.Views;

namespace ValneTra.Droid.Tools
{
	public static class ViewGroupUtils
	{
		public static ViewGroup GetParent(View view) {
			return (ViewGroup) view.Parent;
		}

		public static void RemoveView(View view) {
			ViewGroup viewGroup=ViewGroupUtils.GetParent(view);
			if (viewGroup != null) {
				viewGroup.RemoveView(view);
			}
		}

		public static void ReplaceView(View currentView,View newView) {
			ViewGroup parent=ViewGroupUtils.GetParent(currentView);
			if (parent == null) {
				return;
			}
			// The index is read before removal, because afterwards the view is no longer a child.
			int index=parent.IndexOfChild(currentView);
			ViewGroupUtils.RemoveView(currentView);
			ViewGroupUtils.RemoveView(newView);
			parent.AddView(newView,index);
		}
	}
}
