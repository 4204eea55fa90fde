using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using NetworkModule;
using USB_VCP;
using Xunit;

namespace Tests.Network
{
    /// <summary>
    /// NetworkModule's embedded descriptions as its storages read them.
    /// </summary>
    public class ResourceTests
    {
        [Fact]
        public void ObjectListsHoldTheDriveObjects()
        {
            var ids = new[] { ("OBJ_COMMAND", 1), ("OBJ_STATUS", 2), ("OBJ_MODE_OP", 3), ("OBJ_ERR_CODE", 4), ("OBJ_WARN_CODE", 5),
                ("OBJ_PP_STATUS", 6), ("OBJ_HP_STATUS", 7), ("OBJ_GINPUT", 8), ("OBJ_GOUTPUT", 9), ("OBJ_DRV_EVENT", 10),
                ("OBJ_CUR_POS", 16), ("OBJ_TARGET_POS", 17), ("OBJ_START_SPD", 18), ("OBJ_MOVE_SPD", 19),
                ("OBJ_POS_ACCR", 20), ("OBJ_POS_DECR", 21), ("OBJ_USE_ENCCNT", 22) };
            // The servo list adds the two parameters the autotuning screen reads by name.
            var servoIds = ids.Concat(new[] { ("PULSEPERREVOLUTION", 48), ("DriveSpeedMax", 49) }).ToArray();
            foreach (var (list, expected) in new[] { ((StorageObjectsList)new StorageObjectsListAlleriaSERVO2(null), servoIds), (new StorageObjectsListAlleriaPOS(null), ids) })
            {
                Assert.True(list.Init());
                Assert.Equal(expected.Length, list.ObjectsInfo.Count);
                foreach (var (name, id) in expected)
                    Assert.Equal(id, list.FindObject(name).ID);
                Assert.NotNull(list.OBJ_DRV_EVENT);
            }
        }

        [Fact]
        public void MotorDBTablesLoadTheirItemsWithNestedFields()
        {
            // The drive is not connected, so the job stops after building the table.
            foreach (var type in new[] { DEVICE_TYPE.Alleria_SERVO2, DEVICE_TYPE.Alleria_SERVO2_ABS, DEVICE_TYPE.DEVICE_POS })
            {
                var motordb = new VCPComm_MotorDB(new VCPComm_V2(), type).MotorDB;
                motordb.MotorDBLoader.WorkLoading(null, new DoWorkEventArgs(null));
                Assert.False(motordb.Loaded);
                Assert.True(motordb.MotorDBList.Count > 20);
                Assert.All(motordb.MotorDBList, item => Assert.Contains(item.Category, new[] { "Drive", "Motor" }));
                Assert.Equal(motordb.MotorDBList.Count, motordb.MotorDBList.Select(item => item.Address).Distinct().Count());

                var item12 = motordb.GetItem(12);
                item12.Value = 0x05;
                Assert.Equal(1u, motordb.GetNestedItem(12, 0, 1).Value);
                Assert.Equal(0u, motordb.GetNestedItem(12, 1, 1).Value);
                Assert.Null(motordb.GetNestedItem(12, 0, 2));
            }
        }

        [Fact]
        public void EsiFilesGiveDiagnosisTextsAndTheirDictionary()
        {
            var rm = new ResourceManager("NetworkModule.Properties.Resources", typeof(DevicePOS).Assembly);
            var set = rm.GetResourceSet(CultureInfo.InvariantCulture, true, true).Cast<DictionaryEntry>().ToList();
            var esis = set.Where(e => ((string)e.Key).StartsWith("ESIFILE_")).Select(e => (string)e.Value).ToList();
            Assert.Equal(5, esis.Count);
            foreach (string esi in esis)
            {
                var found = new uint[] { 0x101, 0x201, 0x301 }.Select(pc => EtherCATESIFile.LoadDiagnosisHistory(esi, pc, 0x10000)).Where(d => d.Count > 0).ToList();
                Assert.Single(found);
                Assert.Equal("No error", found[0][0x0001]);
                Assert.Empty(EtherCATESIFile.LoadDiagnosisHistory(esi, 0x101, 0x20000).Concat(EtherCATESIFile.LoadDiagnosisHistory(esi, 0x999, 0x10000)));
            }
            var identity = EtherCATESIFile.LoadObjectDictionary(esis[0], 0x101, 0x10000).Concat(EtherCATESIFile.LoadObjectDictionary(esis[0], 0x201, 0x10000))
                .Concat(EtherCATESIFile.LoadObjectDictionary(esis[0], 0x301, 0x10000)).Single(o => o.ID == 0x1018);
            Assert.Equal(4, identity.SubObjects.Count);

            var labels = set.Where(e => ((string)e.Key).StartsWith("KEYWORD_INFO_")).Select(e => (string)e.Value).ToList();
            Assert.Equal(5, labels.Distinct().Count());
        }
    }
}
