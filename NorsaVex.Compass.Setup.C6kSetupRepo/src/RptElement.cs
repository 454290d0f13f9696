/*
 * Report-side wrapper around one setup data-model element, holding its names, module identifiers,
 * child report elements, parameter lines and Modbus details. The constructor fills the identity
 * fields from the data element, and callers fill Children, Parameters and ModbusDetails
 * afterwards. HashValue folds the hashes of the children and parameter lines into one number.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using System.Drawing;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class RptElement
    {
        RptElementList children = new RptElementList();
        RptParameterList parameters = new RptParameterList();

        public RptElement(CLElementBase dataElement, string className)
        {
            this.ClassName = className;
            this.DataElement = dataElement;
            // With a null data element, only ClassName is set, and the names and ids stay null.
            if (DataElement != null)
            {
                this.ElementName = dataElement.FullName;
                this.ElementPath = dataElement.NodeName;
                CLElementBase element = DataElement;
                // Walks up the Owner chain to the nearest CLModule, starting with the element
                // itself. If an owner is not a CLElementBase, the cast yields null and the walk
                // stops with no ids set.
                while (element != null && !(element is CLModule))
                {
                    element = element.Owner as CLElementBase;
                }
                if (element is CLModule)
                {
                    this.EquipmentId = (element as CLModule).EquipmentId;
                    this.ApplicationId = (element as CLModule).ApplicationId;
                }
            }
        }

        public string ClassName { get; private set; }
        public string ElementName { get; set; }
        public string ElementPath { get; set; }

        public string ApplicationId { get; set; }
        public string EquipmentId { get; set; }

        public bool Active { get; set; }

        public string Bookmark { get; set; }

        internal Size GridSize { get; set; }
        internal CLElementBase DataElement { get; private set; }

        internal RptElementList Children
        {
            get { return children; }
        }

        public RptParameterList Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Starts as an empty instance so callers can fill it without a null check, and it can be
        /// replaced as a whole through the setter.
        /// </summary>
        RptModbusDetails modbusDetails = new RptModbusDetails();

        public RptModbusDetails ModbusDetails
        {
            get { return modbusDetails;  }
            set { modbusDetails = value; }
        }

        #region For clone

        internal virtual int HashValue
        {
            get
            {
                // Only children and parameter values count. Names, ids, Active, Bookmark and
                // ModbusDetails don't change the result.
                int hashValue = (0 ^
                    Children.HashValue ^
                    Parameters.HashValue);
                return hashValue;
            }
        }

        #endregion
    }
}
