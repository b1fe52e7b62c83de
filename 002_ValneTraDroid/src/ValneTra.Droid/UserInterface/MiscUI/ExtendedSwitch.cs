using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Widget;

namespace ValneTra.Droid.UserInterface.MiscUI
{
    public class ExtendedSwitch : SwitchCompat
    {
        /// <summary>
        /// Holds every handler subscribed through SilentableCheckedChange so they can be detached
        /// and reattached as a group. Handlers added straight to CheckedChange are not listed and
        /// keep firing.
        /// </summary>
        List<EventHandler<CompoundButton.CheckedChangeEventArgs>> checkChangedEventHandlers = new List<EventHandler<CompoundButton.CheckedChangeEventArgs>>();

        public ExtendedSwitch(Context context) : base (context){}

        public ExtendedSwitch(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ExtendedSwitch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }


        public event EventHandler<CheckedChangeEventArgs> SilentableCheckedChange
        {
            add { 
                base.CheckedChange += value;
                // A handler added twice is listed twice, matching its two subscriptions.
                checkChangedEventHandlers.Add(value);
            }
            remove { 
                base.CheckedChange -= value;
                // List.Remove drops one occurrence, keeping the list in step with the single
                // unsubscription.
                checkChangedEventHandlers.Remove(value);
            }
        }

        /// <summary>
        /// Sets the checked, unregistering all SilentableCheckChange events in the meantime (but not the default CheckedChange events).
        /// </summary>
        /// <param name="c">If set to <c>true</c> checked.</param>
        public void SilentlySetChecked(bool c)
        {
            //Remove all checkChecked - EventHandlers (and only silentable ones)
            RemoveSilentableCheckedChangeEvents();
            //Set it checked
            Checked = c;
            //Readd these EventHandlers
            ApplySilentableCheckedChangeEvents();
        }

        /// <summary>
        /// Removes the silentable checked change events.
        /// </summary>
        public void RemoveSilentableCheckedChangeEvents()
        {
            foreach (EventHandler<CheckedChangeEventArgs> c in checkChangedEventHandlers)
            {
                base.CheckedChange -= c;
            }
        }

        /// <summary>
        /// Applies the silentable checked changed events.
        /// </summary>
        public void ApplySilentableCheckedChangeEvents()
        {
            // Call this only after RemoveSilentableCheckedChangeEvents; otherwise each listed
            // handler ends up subscribed twice and fires twice per change.
            foreach (EventHandler<CheckedChangeEventArgs> c in checkChangedEventHandlers)
            {
                base.CheckedChange += c;
            }
        }
    }
}
