/*
 * Carries a message type and an ID, both as XML attributes, plus a display text that XML
 * serialization ignores. The validation provider fills that text after loading. The two-argument
 * constructor leaves the ID null.
 */
using System;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.Validation
{
  public class XLMessage
  {
    [XmlAttribute("Type")]
    public XTMessageType    MessageType;
    [XmlAttribute("ID")]
		public string           MessageID;
    protected string        _MessageString;


    
    public XLMessage()
    {
    }

    public XLMessage(XTMessageType messageType, string messageString) : this(messageType, null, messageString)
    {
    }

    public XLMessage(XTMessageType messageType, string messageId, string messageString)
    {
      this.MessageType   = messageType;
      this.MessageID     = messageId;
      this.MessageString = messageString;
    }
		[XmlIgnore] 
    public virtual string MessageString
    {
      get {return _MessageString;}
      set {_MessageString = value;}
    }
  } 
}
