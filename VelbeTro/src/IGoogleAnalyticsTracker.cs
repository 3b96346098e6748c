/*
 * Declares calls that send exceptions with a fatal flag, screen names and categorized events to an
 * analytics tracker.
 */
using System;

namespace VelbeTro
{
	public interface IGoogleAnalyticsTracker
	{
		void TrackExceptionInGoogleAnalytics (Exception e, bool fatal);

		void TrackScreenView (String screenName);

		void TrackEvent (String eventCategory, String eventName, String eventDetails, int eventLabel);
	}
}
