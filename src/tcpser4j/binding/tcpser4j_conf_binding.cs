/*
 * Maps two configuration records, event actions and lines, to and from XML elements whose
 * attributes carry each property. Reading goes through the XmlElement constructor into readXML,
 * which copies each attribute that is present and leaves the others unchanged. Writing goes
 * through writeXML, which emits an attribute only for properties that are not null. Enum-like
 * values go through ActionList and DirectionList, numbers and booleans through _TypeConverter, and
 * strings are copied as they are. Each writeXML call builds its element inside a new XmlDocument
 * of its own.
 */
namespace TcpSerSharp.tcpser4j.binding {
	using System;
	using System.Xml;
	using TcpSerSharp.xml.binding;
	
	/// <summary>
	/// Holds one event action entry; every property is optional and starts out null, so an unset
	/// property stays distinct from a set default.
	/// </summary>
	[System.Serializable()]
	public  class EventActionInfo   
	{
	
		///  Name of the generated XML element.
		private const System.String sObjName = "EventActionInfo";
		
		
		
	   ///  Field _oType 
	   private  System.String _oType ;
	   ///  Field _oAction 
	   private  ActionList _oAction ;
	   ///  Field _oDirection 
	   private  DirectionList _oDirection ;
	   ///  Field _oContent 
	   private  System.String _oContent ;
	   ///  Field _oIterations 
	   private  System.Nullable<int> _oIterations ;
	   ///  Field _oAsynchronous 
	   private  System.Nullable<bool> _oAsynchronous ;
         public EventActionInfo() : base()
         {
         }
         
         
         /// <summary>
         /// Populates the object from the given element; el must not be null, since readXML reads
         /// its Attributes directly.
         /// </summary>
         public EventActionInfo(XmlElement el) : this()
         {
            this.readXML(el);
         }
         
            public virtual System.String Type
            {
                get
                {
                    return this._oType;
                }
            
                set
                {
                    this._oType = value;
                }
                
            }
            
            

            public virtual ActionList Action
            {
                get
                {
                    return this._oAction;
                }
            
                set
                {
                    this._oAction = value;
                }
                
            }
            
            

            public virtual DirectionList Direction
            {
                get
                {
                    return this._oDirection;
                }
            
                set
                {
                    this._oDirection = value;
                }
                
            }
            
            

            public virtual System.String Content
            {
                get
                {
                    return this._oContent;
                }
            
                set
                {
                    this._oContent = value;
                }
                
            }
            
            

            /// <summary>
            /// Nullable so that a missing iterations attribute stays null rather than becoming 0,
            /// and writeXML then leaves the attribute out.
            /// </summary>
            public virtual System.Nullable<int> Iterations
            {
                get
                {
                    return this._oIterations;
                }
            
                set
                {
                    this._oIterations = value;
                }
                
            }
            
            

            public virtual System.Nullable<bool> Asynchronous
            {
                get
                {
                    return this._oAsynchronous;
                }
            
                set
                {
                    this._oAsynchronous = value;
                }
                
            }
            
            

      /// <summary>
      /// Returns true if all values are valid and required fields are not null. <br>
      /// This method returns always true.
      /// </summary>
      public virtual bool validate()
      {
         return true;
      }

      /// <summary>
      /// Copies each attribute that is present into its property and leaves absent ones at their
      /// current value, so calling it on an already filled object merges rather than replaces.
      /// Attribute names are matched case-sensitively, so Type="x" is ignored.
      /// </summary>
      public virtual void readXML(XmlElement el)
      {
         if (el.Attributes["type"] != null)
         {
            this.Type = el.Attributes["type"].InnerText;
         }
         if (el.Attributes["action"] != null)
         {
            // The attribute text becomes an ActionList through its valueOf method, and writeXML
            // writes it back with ToString.
            this.Action = ActionList.valueOf(el.Attributes["action"].InnerText);
         }
         if (el.Attributes["direction"] != null)
         {
            this.Direction = DirectionList.valueOf(el.Attributes["direction"].InnerText);
         }
         if (el.Attributes["content"] != null)
         {
            this.Content = el.Attributes["content"].InnerText;
         }
         if (el.Attributes["iterations"] != null)
         {
            // Parsing is handed to _TypeConverter along with the class and property names, so the
            // converter is told which field the text came from.
            this.Iterations = _TypeConverter.ParseInteger(el.Attributes["iterations"].InnerText, "EventActionInfo", "Iterations");
         }
         if (el.Attributes["asynchronous"] != null)
         {
            this.Asynchronous = _TypeConverter.ParseBoolean(el.Attributes["asynchronous"].InnerText, "EventActionInfo", "Asynchronous");
         }
      }

		/// <summary>
		/// Generates a XML element with the node EventActionInfo.
		/// </summary>
      public virtual XmlElement writeXML()
      {
         return this.writeXML(sObjName);
      }
      
      /// <summary>
      /// Generates a XML element.
      /// </summary>
      /// <param name="name">Name of generated XML element.</param>
      public virtual XmlElement writeXML(System.String name)
      {
         // A fresh XmlDocument owns the element, so a caller must import it before inserting it
         // into another document; System.Xml rejects appending a node owned by a different
         // document.
         XmlDocument doc = new XmlDocument();
         XmlElement el = doc.CreateElement(name);
         if (this.Type != null)
         {
            el.SetAttribute("type", this.Type);
         }
         if (this.Action != null)
         {
            el.SetAttribute("action", this.Action.ToString());
         }
         if (this.Direction != null)
         {
            el.SetAttribute("direction", this.Direction.ToString());
         }
         if (this.Content != null)
         {
            el.SetAttribute("content", this.Content);
         }
         // Comparing the nullable to null tests HasValue, so an Iterations of 0 is still written
         // while an unset value is left out.
         if (this.Iterations != null)
         {
            el.SetAttribute("iterations", _TypeConverter.BuildInteger(this.Iterations));
         }
         if (this.Asynchronous != null)
         {
            el.SetAttribute("asynchronous", _TypeConverter.BuildBoolean(this.Asynchronous));
         }

         return el;
      }
      
   }
	
	/// <summary>
	/// Holds a single optional port number that is read from and written to a port attribute.
	/// </summary>
	[System.Serializable()]
	public  class Line   
	{
	
		///  Name of the generated XML element.
		private const System.String sObjName = "Line";
		
		
		
	   ///  Field _oPort 
	   private  System.Nullable<int> _oPort ;
         public Line() : base()
         {
         }
         
         
         public Line(XmlElement el) : this()
         {
            this.readXML(el);
         }
         
            public virtual System.Nullable<int> Port
            {
                get
                {
                    return this._oPort;
                }
            
                set
                {
                    this._oPort = value;
                }
                
            }
            
            

      /// <summary>
      /// Returns true if all values are valid and required fields are not null. <br>
      /// This method returns always true.
      /// </summary>
      public virtual bool validate()
      {
         return true;
      }

      public virtual void readXML(XmlElement el)
      {
         if (el.Attributes["port"] != null)
         {
            // Port is only assigned when the attribute exists, so a Line read from an element
            // without a port keeps Port null, and writeXML later omits the attribute.
            this.Port = _TypeConverter.ParseInteger(el.Attributes["port"].InnerText, "Line", "Port");
         }
      }

		/// <summary>
		/// Generates a XML element with the node Line.
		/// </summary>
      public virtual XmlElement writeXML()
      {
         return this.writeXML(sObjName);
      }
      
      /// <summary>
      /// Generates a XML element.
      /// </summary>
      /// <param name="name">Name of generated XML element.</param>
      public virtual XmlElement writeXML(System.String name)
      {
         // As in EventActionInfo.writeXML, the element belongs to its own per-call document and
         // needs importing before use elsewhere.
         XmlDocument doc = new XmlDocument();
         XmlElement el = doc.CreateElement(name);
         if (this.Port != null)
         {
            el.SetAttribute("port", _TypeConverter.BuildInteger(this.Port));
         }

         return el;
      }
      
   }
}
