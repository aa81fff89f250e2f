/*
 * Holds one feed URL with its name and notification times, as stored in settings.
 */
using System;
using System.Collections.Generic;

namespace IssFlyoverGrowler
{
    class SpaceflightUrlClass
    {
        public string spaceflightUrl;
        public string name;
        public List<TimeSpan> notificationTimes = new List<TimeSpan>();
    }
}
