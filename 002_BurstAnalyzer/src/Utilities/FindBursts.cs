/*
 * Scans a photon time trace bin by bin on a background thread and collects burst intervals.
 * OnDoWork triggers on a bin above MinLevel, grows the range left and right until a dark stretch
 * longer than DarkWidth, then keeps the range only if its width, total photons, average rate and
 * longest peak run pass their limits. CheckMultiLevel performs each threshold test over the
 * per-trace values, combining the enabled traces by sum, and, or or. Execute must be called to
 * store the time window and start the worker; results go to Bursts and the worker result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Burst_Analyzer.Utilities {
  public class FindBursts:BackgroundWorker {
    private DataFileHandling.PhotonHandling photonHandling;
    private ClassSpcFile dataFile;
    private Configuration.ConfigBursts paramBurst;
    private Configuration.TimeTraces paramTimeTraces;
    private Configuration.ConfigNoiseCorrection paramNoiseCorrection;
    /// <summary>
    /// Passed by ref to every GetTimetraceBin call, so that method may change them and later bins
    /// see the updated values.
    /// </summary>
    private double startTime_ms;
    private double stopTime_ms;
    /// <summary>
    /// Each entry is a bin-aligned range in ms; the same list instance becomes the worker result.
    /// </summary>
    public List<TimetraceRange> Bursts;

    public FindBursts(DataFileHandling.PhotonHandling photonHandling, ClassSpcFile dataFile,
      Configuration.ConfigBursts paramBurst, Configuration.TimeTraces paramTimeTraces,
      Configuration.ConfigNoiseCorrection paramNoiseCorrection) {
      this.photonHandling = photonHandling;
      this.dataFile = dataFile;
      this.paramBurst = paramBurst;
      this.paramTimeTraces = paramTimeTraces;
      this.paramNoiseCorrection = paramNoiseCorrection;
      this.WorkerReportsProgress = true;
      this.WorkerSupportsCancellation = true;
      Bursts = new List<TimetraceRange>();
    } // FindBursts

    /// <summary>
    /// Stores the window, then starts the worker; BackgroundWorker rejects a second RunWorkerAsync
    /// while one is still running.
    /// </summary>
    public void Execute(double startTime_ms, double stopTime_ms) {
      this.startTime_ms = startTime_ms;
      this.stopTime_ms = stopTime_ms;
      RunWorkerAsync();
    } // execute

    protected override void OnDoWork(DoWorkEventArgs e) {
      bool result;
      int i, j, k, bin_start, bin_stop;
      double[] dataValues;
      double[] burstValues = new double[photonHandling.TimeTracesCount];
      int[] numberPeak = new int[photonHandling.TimeTracesCount];
      TimetraceRange burst;

      ReportProgress(0, "init...");

      // The scan stops at the end of the indexed file or once MaxCount bursts are found.
      for (i = 0; i * photonHandling.TimeBin_ms < dataFile.IdxFileMaxX_ms && Bursts.Count < paramBurst.MaxCount; i++) {
        if (this.CancellationPending) {
          e.Cancel = true;
          return;
        }
        // Reports every 500 ms of trace time; with 1 ms bins and a 1,000,000 ms file, bin 250000
        // reports 25%.
        if ((i % (int)(500 / photonHandling.TimeBin_ms)) == 0) {
          int percent = (int)((i * photonHandling.TimeBin_ms) / dataFile.IdxFileMaxX_ms * 100);
          ReportProgress(percent, Bursts.Count + " Burst(s) found... (" + percent + "%)");
        }

        dataValues = dataFile.GetTimetraceBin(photonHandling, i, 0, ref this.startTime_ms, ref this.stopTime_ms,
          paramTimeTraces, paramNoiseCorrection);
        // Trigger test on the raw bin values, not divided by the bin width, using strict
        // greater-than; initRes false means an unset MinLevel never triggers.
        result = CheckMultiLevel(false, dataValues, paramBurst.MinLevel, true, false);

        if (result) {
          bin_start = i;
          bin_stop = i;

          // j counts consecutive dark bins. A bin whose rate is at or below FlankLevel is dark;
          // any brighter bin becomes the new start and resets j. With 1 ms bins and DarkWidth 2,
          // the walk ends after three dark bins in a row, or at bin 0.
          j = 0;
          k = i - 1;
          while (k >= 0 && j * photonHandling.TimeBin_ms <= paramBurst.DarkWidth) {
            dataValues = dataFile.GetTimetraceBin(photonHandling, k, -1, ref this.startTime_ms, ref this.stopTime_ms,
              paramTimeTraces, paramNoiseCorrection);
            for (int n = 0; n < dataValues.Length; n++) {
              dataValues[n] /= photonHandling.TimeBin_ms;
            } // for
            // initRes true: with no flank level enabled every bin counts as dark, so the start
            // stays at the trigger bin.
            result = CheckMultiLevel(true, dataValues, paramBurst.FlankLevel, false, true);
            if (!result) {
              bin_start = k;
              j = 0;
            } else {
              j++;
            } // if-else
            k--;
          } // while
          j = 0;
          // Same walk forward, bounded by the file end; the last non-dark bin becomes the burst
          // end.
          k = i + 1;
          while (k * photonHandling.TimeBin_ms < dataFile.IdxFileMaxX_ms && j * photonHandling.TimeBin_ms <= paramBurst.DarkWidth) {
            dataValues = dataFile.GetTimetraceBin(photonHandling, k, 1, ref this.startTime_ms, ref this.stopTime_ms,
              paramTimeTraces, paramNoiseCorrection);
            for (i = 0; i < dataValues.Length; i++) {
              dataValues[i] /= photonHandling.TimeBin_ms;
            } // for
            result = CheckMultiLevel(true, dataValues, paramBurst.FlankLevel, false, true);
            if (!result) {
              bin_stop = k;
              j = 0;
            } else {
              j++;
            } // if-else
            k++;
          } // while
          // Makes bin_stop exclusive so j is the width in bins, e.g. bins 10 to 14 give j = 5.
          bin_stop++;
          j = (bin_stop - bin_start);

          if ((j * photonHandling.TimeBin_ms >= paramBurst.MinWidth) &&
            (j * photonHandling.TimeBin_ms <= paramBurst.MaxWidth)) {
            for (i = 0; i < photonHandling.TimeTracesCount; i++) {
              burstValues[i] = 0.0;
            } // for
            // Sums counts per trace over the burst to get total photons, tested against PhotMin
            // (>=) and PhotMax (<=), both passing when unset.
            k = bin_start;
            while (k < bin_stop) {
              dataValues = dataFile.GetTimetraceBin(photonHandling, k, 1, ref this.startTime_ms, ref this.stopTime_ms,
                paramTimeTraces, paramNoiseCorrection);
              for (i = 0; i < photonHandling.TimeTracesCount; i++) {
                burstValues[i] += dataValues[i];
              } // for
              k++;
            } // while
            result = true;

            if (result) {
              result = CheckMultiLevel(true, burstValues, paramBurst.PhotMin, true, true);
            }
            if (result) {
              result = CheckMultiLevel(true, burstValues, paramBurst.PhotMax, false, true);
            }

            // Divides by the burst duration in ms to turn the totals into average rates for AvgMin
            // and AvgMax.
            for (i = 0; i < photonHandling.TimeTracesCount; i++) {
              burstValues[i] /= (j * photonHandling.TimeBin_ms);
            } // for

            if (result) {
              result = CheckMultiLevel(true, burstValues, paramBurst.AvgMin, true, true);
            }
            if (result) {
              result = CheckMultiLevel(true, burstValues, paramBurst.AvgMax, false, true);
            }

            if (result) {
              for (i = 0; i < photonHandling.TimeTracesCount; i++) {
                burstValues[i] = 0.0;
                numberPeak[i] = 0;
              } // for
              // For each trace with an enabled PeakLevel, finds the longest run of consecutive
              // bins whose rate reaches that level. burstValues holds that run length in bins, is
              // then converted to ms, and must not exceed PeakWidth.
              k = bin_start;
              while (k < bin_stop) {
                dataValues = dataFile.GetTimetraceBin(photonHandling, k, 1, ref this.startTime_ms, ref this.stopTime_ms,
                  paramTimeTraces, paramNoiseCorrection);
                for (i = 0; i < dataValues.Length; i++) {
                  dataValues[i] /= (photonHandling.TimeBin_ms);
                } // for
                for (i = 0; i < photonHandling.TimeTracesCount; i++) {
                  if (paramBurst.PeakLevel.Items[i].Enabled) {
                    if (dataValues[i] >= paramBurst.PeakLevel.Items[i].Level) {
                      numberPeak[i]++;
                      if (numberPeak[i] > burstValues[i]) {
                        burstValues[i] = numberPeak[i];
                      }
                    } else {
                      numberPeak[i] = 0;
                    } // if-else
                  } // if
                } // for
                k++;
              } // while
              for (i = 0; i < dataValues.Length; i++) {
                burstValues[i] *= (photonHandling.TimeBin_ms);
              }
              result = CheckMultiLevel(true, burstValues, paramBurst.PeakWidth, false, true);
            }

            if (result) {
              // Extends the stored range one bin earlier, clamped at bin 0, before converting to
              // ms.
              bin_start = Math.Max(0, bin_start - 1);
              j = (bin_stop - bin_start);
              burst.Start_ms = bin_start * photonHandling.TimeBin_ms;
              burst.Width_ms = j * photonHandling.TimeBin_ms;
              burst.Filename = dataFile.FilenameSet;
              Bursts.Add(burst);
            } // if
          } // if
          // Resumes the scan after the burst; the loop's i++ moves the next trigger test to
          // bin_stop + 1.
          i = bin_stop;
        } // if
      } // for

      // Publishes the list as the worker result, with a final 100% report.
      if (!e.Cancel) {
        ReportProgress(100, "Done");
        e.Result = Bursts;
      } // if
    } //.OnDoWork

    /// <summary>
    /// Compares per-trace values with the enabled levels of multiLevel. Only traces whose
    /// TimeTracesY entry is non-null and whose item is enabled take part. bigger picks greater-than
    /// versus less-than, and includeEqual adds equality. When no trace takes part, initRes is
    /// returned, so each caller chooses whether an unset filter passes (true) or fails (false).
    /// </summary>
    private bool CheckMultiLevel(bool initRes, double[] dataValues, Configuration.MultiLevel multiLevel,
      bool bigger, bool includeEqual) {
      bool result, levelResult, noLevelEnabled;

      // Sum mode compares the total of the values with the total of the levels: values 3 and 4
      // against levels 2 and 6 give 7 >= 8, which is false.
      if (multiLevel.Logic == Configuration.BoolAusw.Sum) {
        noLevelEnabled = true;
        double sum = 0.0;
        double threshold = 0.0;
        for (int i = 0; i < Const.TimeTraceCountMax; i++) {
          if (photonHandling.TimeTracesY[i] != null && multiLevel.Items[i].Enabled) {
            noLevelEnabled = false;
            sum += dataValues[i];
            threshold += multiLevel.Items[i].Level;
          }
        }
        if (bigger) {
          if (includeEqual) {
            result = (sum >= threshold);
          } else {
            result = (sum > threshold);
          }
        } else {
          if (includeEqual) {
            result = (sum <= threshold);
          } else {
            result = (sum < threshold);
          }
        }
        if (noLevelEnabled) {
          result = false;
        }
      } else {
        // And starts true and Or starts false, so the first enabled trace alone decides the
        // initial outcome.
        if (multiLevel.Logic == Configuration.BoolAusw.And) {
          result = true;
        } else {
          result = false;
        }
        noLevelEnabled = true;
        for (int i = 0; i < Const.TimeTraceCountMax; i++) {
          if (photonHandling.TimeTracesY[i] != null && multiLevel.Items[i].Enabled) {
            noLevelEnabled = false;
            if (bigger) {
              if (includeEqual) {
                levelResult = (dataValues[i] >= multiLevel.Items[i].Level);
              } else {
                levelResult = (dataValues[i] > multiLevel.Items[i].Level);
              }
            } else {
              if (includeEqual) {
                levelResult = (dataValues[i] <= multiLevel.Items[i].Level);
              } else {
                levelResult = (dataValues[i] < multiLevel.Items[i].Level);
              } // inner if not equal
            } // outer if bigger
            if (multiLevel.Logic == Configuration.BoolAusw.And) {
              result = result && levelResult;
            } else {
              result = result || levelResult;
            } // if-else
          } // if
        } // for
      } // if-else

      if (noLevelEnabled) {
        result = initRes;
      }

      return result;
    } // CheckMultiLevel
  } // class FindBursts
} // namespace
