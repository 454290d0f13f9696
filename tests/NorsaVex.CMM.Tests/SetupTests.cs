/*
 * Builds a condition-monitoring setup from inline XML, configures it and runs one processing
 * sequence end to end. The test points the application data folder at a fresh temporary directory,
 * writes the application config there and registers the resource assembly, all before the setup is
 * read. The XML is deserialised into a CmmApplication, which is configured, activated and
 * executed. The formula block writes 2 * 3.5 into register 5, and the value output block hands
 * that register to the text-file system output's FIFO, where the test reads the value back.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Processing;
using NorsaVex.CMM.Values;
using NorsaVex.Common.Util;
using Xunit;

namespace NorsaVex.CMM.Tests
{
    public class SetupTests
    {
        /// <summary>
        /// The setup text is passed through string.Format, so {0} becomes the output file path and
        /// any other brace in it would have to be doubled.
        /// </summary>
        private const string Setup = @"<?xml version='1.0' encoding='utf-8'?>
<Setup><CMM ConfigVersion='4.7'>
  <EnableSoE>false</EnableSoE>
  <SetupVersion>3</SetupVersion>
  <DeviceDescriptors />
  <MachineMonitors>
    <MachineMonitor ID='100'>
      <Alias>Machine 1</Alias>
      <FIFO><MaxCount>1000</MaxCount><AlarmFillLevel>0.8</AlarmFillLevel></FIFO>
      <RegisterTable />
      <MachineApplications>
        <MachineApplication ID='101' MachineState='8' Always='true'>
          <Alias>Calculated</Alias>
          <ProcessingSequenceList>
            <ProcessingSequence ID='102'>
              <ProcessBlockList>
                <FormulaBlock>
                  <Inputs />
                  <Outputs><Port RegisterID='5' /></Outputs>
                  <Formula>2 * 3.5</Formula>
                  <RangeHigh>100</RangeHigh>
                  <RangeLow>0</RangeLow>
                </FormulaBlock>
                <ValueOutputBlock>
                  <Inputs><Port RegisterID='5' /></Inputs>
                  <OutputItem><SystemOutputBlockID>1</SystemOutputBlockID><OutputAddress>1/2/3</OutputAddress></OutputItem>
                  <ValueType>RMS</ValueType>
                </ValueOutputBlock>
              </ProcessBlockList>
            </ProcessingSequence>
          </ProcessingSequenceList>
        </MachineApplication>
      </MachineApplications>
    </MachineMonitor>
  </MachineMonitors>
  <SystemOutputs>
    <TextFileOutput ID='1'>
      <FIFO><MaxCount>100</MaxCount><AlarmFillLevel>0.8</AlarmFillLevel></FIFO>
      <Filename>{0}</Filename>
    </TextFileOutput>
  </SystemOutputs>
</CMM></Setup>";

        [Fact]
        public void SetupIsDeserialisedConfiguredAndItsFormulaBlockRuns()
        {
            // A Guid in the folder name gives each run its own directory, so runs never share
            // config or output files.
            string dir = Path.Combine(Path.GetTempPath(), "cmmtest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            CmmEnvironment.UseAppData(dir);
            // Statistics collection is switched off through the app config file, which must exist
            // before the configuration helper looks it up.
            File.WriteAllText(Path.Combine(dir, "CMMApp.config"),
                "<configuration><appSettings><add key='StatisticsCollection' value='false'/></appSettings></configuration>");
            KResManager.AddResourceAssembly(typeof(CmmApplication).Assembly, "NorsaVex.CMM.Resources");
            string error;
            // The helper must resolve the config file inside the redirected application data
            // folder; an empty result would mean it was not found.
            Assert.NotEmpty(KApplicationHelper.GetAbsoluteAppConfigFilename("CMMApp.config", out error));

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(string.Format(Setup, Path.Combine(dir, "out.txt")));
            // Only the CMM element is handed to the serializer, so the enclosing Setup element
            // never has to match a serialisable type.
            var cmm = (CmmApplication)new XmlSerializer(typeof(CmmApplication)).Deserialize(new XmlNodeReader(doc.GetElementsByTagName("CMM")[0]));
            // The setup file name is set before Configure runs.
            cmm.SetupFilename = "test.cmm";

            // Configure must succeed and leave every block in the sequence configured, and the
            // FormulaBlock element must come out as a KFormulaBlock.
            Assert.True(cmm.Configure());
            var application = cmm.MachineMonitors[0].MachineApplications[0];
            var blocks = application.ProcessingSequenceList[0].ProcessBlockList;
            Assert.IsType<KFormulaBlock>(blocks[0]);
            Assert.True(blocks.All(b => b.Configured));

            // The application is activated before Execute, which runs its processing sequence
            // once.
            Assert.True(application.Activate(KTimestamp.UtcNow));
            application.Execute();
            var fifo = cmm.SystemOutputs[0].FIFO;
            // One execution yields one FIFO entry: 2 * 3.5 = 7.0, carrying the address and value
            // type given in the output block's XML.
            Assert.Equal(1, fifo.Count);
            var value = (KScalarValue)fifo.PeekValue();
            Assert.Equal(7.0, value.NumericValue);
            Assert.Equal("1/2/3", value.OutputAddress);
            Assert.Equal(EValueType.RMS, value.ValueType);
            // The system outputs are stopped before their directory, which holds out.txt, is
            // deleted.
            cmm.SystemOutputs.Deactivate(KTimestamp.UtcNow);
            Directory.Delete(dir, true);
        }
    }
}
