/*
 * Simulates an OPC data-access connection with no server behind it: AddItem records item names in
 * a dictionary, and values for them are pushed out through DataUpdate. ConnectToGroup sends one
 * batch from a background task after a one-second delay, using fixed answers for version,
 * entry-count and tally items. Activate starts a two-second timer that keeps publishing the
 * current UTC date and time to the date and time items. Connect only raises OpcStateChanged with
 * the updated state. Deactivate stops the timer and forgets every item, so items must be added
 * again before the next activation.
 */
using System.Threading.Tasks;
using NorsaVex.Compass.OpcXmlClientLib;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;
using System.Xml.Serialization;
using System.Timers;
using System;
using System.Collections.Generic;
using System.Threading;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    class FakeOpcDirectAccess: IOpcDirectAccess
    {
        public string URL { get; set; }
        public string GroupName { get; set; }
        public int DeviceUpdateRate { get; set; }
        public double DeadbandAbsolute { get; set; }
        public DAClient Server { get; set; }
        public InputBlockList GroupBlocks { get; set; } = new InputBlockList();
        
        /// <summary>
        /// Maps each item name to the deadband passed to AddItem. The keys decide which items the
        /// timer and ConnectToGroup publish. The stored number is only sent back as a value for
        /// setup version items.
        /// </summary>
        private Dictionary<string, double> Items = new Dictionary<string, double>();

        /// <summary>
        /// Fires every 2000 ms on a thread-pool thread, so UpdateDatetimeOnElapsed runs alongside
        /// whatever the caller is doing.
        /// </summary>
        private System.Timers.Timer updateDatetime = new System.Timers.Timer(2000);

        public FakeOpcDirectAccess(string url, string groupName, int updateRate, double deadband)
        {
            this.URL = url;
            this.GroupName = groupName;
            this.DeviceUpdateRate = updateRate;
            this.DeadbandAbsolute = deadband;
        }

        ~FakeOpcDirectAccess()
        {
            this.updateDatetime.Elapsed -= this.UpdateDatetimeOnElapsed;
        }

        public bool Connect()
        {
            // The sender is null because the event's delegate type expects an OpcDirectAccess, and
            // this class is not one.
            OpcStateChanged?.Invoke(null, SubscriptionState.updated);
            return true;
        }

        public void Disconnect()
        {
            
        }

        public void AddItems(InputBlockList blocks)
        {
            // Bulk registration is not simulated, so callers of the fake must add items one at a
            // time through AddItem.
            throw new NotSupportedException();
        }

        public void AddItem(string name, double deadband)
        {
            Console.WriteLine("Add OPC Item: "+ name + " => "+deadband);
            // Adding a name that already exists overwrites its deadband instead of throwing, as
            // Dictionary.Add would.
            if (Items.ContainsKey(name))
            {
                Items[name] = deadband;
            }
            else
            {
                Items.Add(name, deadband);
            }
        }

        public event OpcDirectAccess.DataEventHandler DataUpdate;
        public event OpcDirectAccess.OpcStateChangedHandler OpcStateChanged;

        public bool Activate()
        {
            if (!this.updateDatetime.Enabled)
            {
                updateDatetime.Start();
            }
            this.updateDatetime.Elapsed += UpdateDatetimeOnElapsed;
	        return true;
        }

        private void UpdateDatetimeOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            var list = new List<ItemValue>();
            foreach (var key in Items.Keys)
            {
                var v = new ItemValue();
                v.ItemName = key;
                v.Quality = new OPCQuality {QualityField = qualityBits.good};
                var datenow = DateTime.UtcNow;
                // Only names containing one of the two date or time paths are published, and
                // continue skips every other item. The event is still raised when the list is
                // empty.
                if (v.ItemName.Contains("/DATE & TIME/Set date"))
                {
                    // Packs the two-digit year offset, month and day into one decimal number.
                    // Int32.Parse drops leading zeros, so a year offset below 10 produces a
                    // five-digit value.
                    var val = String.Format("{0:D2}{1:D2}{2:D2}", datenow.Year-2000, datenow.Month, datenow.Day);
                    v.Value = Int32.Parse(val);
                }
                else if (v.ItemName.Contains("/DATE & TIME/Set time"))
                {
                    // Packs hour, minute and second the same way. For example, hour 0, minute 5
                    // and second 7 give "000507", which parses as 507.
                    var val = String.Format("{0:D2}{1:D2}{2:D2}", datenow.Hour, datenow.Minute, datenow.Second);
                    v.Value = Int32.Parse(val);
                }
                else continue;
                list.Add(v);
            };
            DataUpdate?.Invoke(null, list.ToArray());
        }

        public void Deactivate()
        {
            this.updateDatetime.Stop();
            this.updateDatetime.Elapsed -= UpdateDatetimeOnElapsed;
            // Clearing the items means a later Activate or ConnectToGroup publishes nothing until
            // AddItem is called again.
            Items.Clear();
        }

        public bool ConnectToGroup()
        {
            //Changing the state takes some time. With this delay, the component is able to change the state.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Thread.Sleep(1000);
                    // The keys are read after the delay, so items added during that second are
                    // included in the batch.
                    var keyCollection = Items.Keys;
                    var list = new List<ItemValue>();
                    foreach (var key in keyCollection)
                    {
                        var v = new ItemValue();
                        v.ItemName = key;
                        v.Quality = new OPCQuality { QualityField = qualityBits.good };
                        // Setup version items get back the number stored by AddItem, Number
                        // entries items get 0, and the three time-monitor tally codes get 1. Date,
                        // time and all other items are still added with good quality but no Value
                        // assigned.
                        if (v.ItemName.Contains("Setup version"))
                        {
                            v.Value = Items[key];
                        }
                        else if (v.ItemName.Contains("Number entries"))
                        {
                            v.Value = 0;
                        }
                        else if (!v.ItemName.Contains("/DATE & TIME/Set date") && !v.ItemName.Contains("/DATE & TIME/Set time"))
                        {
                            if (v.ItemName.Contains("/TIME_MONITOR_1/Tallycode"))
                            {
                                v.Value = 1;
                            }
                            else if (v.ItemName.Contains("/TIME_MONITOR_2/Tallycode"))
                            {
                                v.Value = 1;
                            }
                            else if (v.ItemName.Contains("/TIME_MONITOR_3/Tallycode"))
                            {
                                v.Value = 1;
                            }
                        }

                        list.Add(v);
                    };
                    DataUpdate?.Invoke(null, list.ToArray());
                }
                catch (Exception)
                {
                }
            });
            
            // Returns true at once, before the delayed batch has been sent.
            return true;
        }
    }
}
