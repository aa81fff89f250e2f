using System;
using System.Collections.Generic;
using System.Timers;


namespace IssFlyoverGrowler
{
    /// <summary>
    /// Each instance is a timer that carries the pass it belongs to, so its Elapsed handler can
    /// read the pass details from the sender.
    /// </summary>
    class FlyoverNotification : System.Timers.Timer
    {
        public DateTime targetNotificationTime = new DateTime();
        public DateTime flyoverTime = new DateTime();
        public string name = "";
        public string key = "";
    }
    class IssSightingClass
    {
        public List<Timer> timerList = new List<Timer>();
        public List<DateTime> notificationTimeList = new List<DateTime>();
        public DateTime flyoverStart;
        public string duration;
        public int maxElevation;
        public string approach;
        public string departure;
        public string title;

        /// <summary>
        /// Cuts each field out of the feed description by its label. Each start offset is the label
        /// length plus one, so "Title:" gives 7 and "Duration:" gives 10, which skips one
        /// separating space. Each end stops one character before "&lt;br/&gt;" to drop the trailing
        /// space.
        /// </summary>
        public IssSightingClass ParseStringIntoIssSightingClass(string s)
        {
            //get the title information
            int titlePosition = s.IndexOf("Title:") + 7;
            // If a label is missing, IndexOf returns -1 and the start becomes a small positive
            // offset near the beginning. Substring can then throw or return the wrong text, so
            // every label must be present.
            int titleEndPosition = s.IndexOf("<br/>", titlePosition) - 1;
            title = s.Substring(titlePosition, titleEndPosition - titlePosition);
            //get the date
            int datePosition = s.IndexOf("Date:") + 6;
            int dateEndPosition = s.IndexOf("<br/>", datePosition) - 1;
            string date = s.Substring(datePosition, dateEndPosition - datePosition);
            //get the time
            int timePosition = s.IndexOf("Time:") + 6;
            int timeEndPosition = s.IndexOf("<br/>", timePosition) - 1;
            string time = s.Substring(timePosition, timeEndPosition - timePosition);
            //set the flyoverstart time
            this.flyoverStart = DateTime.Parse(date + " " + time);
            //get the duration
            int durationPosition = s.IndexOf("Duration:") + 10;
            int durationEndPosition = s.IndexOf("<br/>", durationPosition) - 1;
            this.duration = s.Substring(durationPosition, durationEndPosition - durationPosition);
            //get the max elevation
            int maxElevPosition = s.IndexOf("Maximum Elevation:") + 18;
            // The elevation ends at the degree sign instead, so the value is the bare number, for
            // example 45 from "Maximum Elevation: 45° <br/>".
            int maxElevEndPosition = s.IndexOf("° <br/>", maxElevPosition);
            this.maxElevation = Convert.ToInt32(s.Substring(maxElevPosition, maxElevEndPosition - maxElevPosition));

            //get the approach
            int approachPosition = s.IndexOf("Approach:") + 10;
            int approachEndPosition = s.IndexOf("<br/>", approachPosition) - 1;
            this.approach = s.Substring(approachPosition, approachEndPosition - approachPosition);

            //get the departure
            int departurePosition = s.IndexOf("Departure:") + 11;
            int departureEndPosition = s.IndexOf("<br/>", departurePosition) - 1;
            this.departure = s.Substring(departurePosition, departureEndPosition - departurePosition);

            return this;
        }
    }
}
