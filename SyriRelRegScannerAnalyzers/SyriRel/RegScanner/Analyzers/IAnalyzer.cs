/*
 * Declares what every registry analyzer offers: a scan that yields a list of outcomes, switches
 * for turning it on or off, progress text and error counts, and operations to fix, ignore or clean
 * up the errors found.
 */
using System;
using System.Collections.Generic;
using SyriRel.RegScanner.Analyzers.Outcomes;
using SyriRel.Ignore;

namespace SyriRel.RegScanner.Analyzers {
    public interface IAnalyzer {
        List<AnalyserOutcome> run();
        List<AnalyserOutcome> getResults();
        void enable();
        void disable();
        void setEnabled(Boolean e);
        void swapEnabled();
        bool Enabled { get; set; }
        int Ignored { get; set; }
        String Current { get; set; }
        int ErrorCount { get; }
        int ActiveErrorCount { get; }
        void cleanUp();
        String Name { get; }
        void fix();
        void ignoreErrors();
    }
}
