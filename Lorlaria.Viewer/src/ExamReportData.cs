/*
 * Plain struct holding one exam result: time spent, score, time-limit text and per-objective
 * scores.
 */
using System;
using System.Collections;

namespace Lorlaria.Viewer
{
    public struct ExamReportData {
        public TimeSpan TimeSpent;
        public double UserScore;
        public string TimeLimitString;
        public Hashtable ObjectiveScoresHash;
    }
}
