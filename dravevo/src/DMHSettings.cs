/*
 * Serializable holder for one flag, which defaults to false.
 */
using System;

namespace dravevo
{
    [Serializable]
    public class DMHSettings
    {
        public bool DisableTotalsResetByStart { get; set; }
    }
}
