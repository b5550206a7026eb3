/*
 * Splits a 16-bit analog input into two analog outputs: the quotient and the remainder of the
 * value divided by 16. LogosSplusInitialize creates the input and both outputs, registers each in
 * the base class's signal lists under its index, and then attaches the change handler. Each input
 * change runs INPUT__POUND___OnChange_0, which writes both outputs, so OUTPUT_1 * 16 + OUTPUT_2
 * always equals the input.
 */
using System;
using Crestron.SimplSharp;                          	// For Basic SIMPL# Classes
using Crestron.Logos.SplusObjects;


using Amib.Threading;

namespace UserModule_PTZCAMERACALMOD
{
    public class UserModuleClass_PTZCAMERACALMOD : SplusObject
    {
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        /// <summary>
        /// The input and output indices are keys in separate lists, so the input and the first
        /// output can both use 0.
        /// </summary>
        private const uint INPUT__POUND____AnalogSerialInput__ = 0;
        private const uint OUTPUT_1__POUND____AnalogSerialOutput__ = 0;
        private const uint OUTPUT_2__POUND____AnalogSerialOutput__ = 1;
        
        AnalogInput INPUT__POUND__;
        AnalogOutput OUTPUT_1__POUND__;
        AnalogOutput OUTPUT_2__POUND__;
        
        SplusNVRAM _SplusNVRAM;
        
        object INPUT__POUND___OnChange_0(Object __EventInfo__)
        
            { 
            // The cast assumes the event info is always a SignalEventArgs.
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                
                    __context__.SourceCodeLine = 178;
                    // Integer division drops the remainder: 37 gives 2, and the largest input,
                    // 65535, gives 4095, which still fits in a ushort.
                    OUTPUT_1__POUND__  .Value = (ushort) ( (INPUT__POUND__  .UshortValue / 16) ) ; 
                    __context__.SourceCodeLine = 179;
                    // The remainder is always in the range 0 to 15: 37 gives 5, which pairs with
                    // the 2 written to OUTPUT_1.
                    OUTPUT_2__POUND__  .Value = (ushort) ( Mod( INPUT__POUND__  .UshortValue , 16 ) ) ; 
                
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            // The finally block has already run ObjectFinallyHandler here, even if the catch block
            // handled an exception.
            return this;
            
        }
        
    public override void LogosSplusInitialize()
    {
        SocketInfo __socketinfo__ = new SocketInfo( 1, this );
        InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName;
        
        _SplusNVRAM = new SplusNVRAM(this);
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        NVRAM = _SplusNVRAM;
        // All signals are created and registered before the handler is attached, so the handler
        // never runs while an output is still unset.
        INPUT__POUND__ = new AnalogInput(INPUT__POUND____AnalogSerialInput__, this);
        m_AnalogInputList.Add(INPUT__POUND____AnalogSerialInput__, INPUT__POUND__);
        
        OUTPUT_1__POUND__ = new AnalogOutput(OUTPUT_1__POUND____AnalogSerialOutput__, this);
        m_AnalogOutputList.Add( OUTPUT_1__POUND____AnalogSerialOutput__, OUTPUT_1__POUND__ );
        
        OUTPUT_2__POUND__ = new AnalogOutput(OUTPUT_2__POUND____AnalogSerialOutput__, this);
        m_AnalogOutputList.Add( OUTPUT_2__POUND____AnalogSerialOutput__, OUTPUT_2__POUND__ );
        
        
        INPUT__POUND__.OnAnalogChange.Add( new InputChangeHandlerWrapper( INPUT__POUND___OnChange_0 , false ) );
        
        
    }
    
     public override void LogosSimplSharpInitialize()
    {
        
        
    }
    
    public UserModuleClass_PTZCAMERACALMOD ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}    
    /// <summary>
    /// Returns an int flag rather than a bool: 1 for null and 0 otherwise.
    /// </summary>
    public int  IsNull ( object obj )
    {
        if ( obj != null )
            return 0;
        else return 1;
    }
    
    
    [SplusStructAttribute(-1, true, false)]
public class SplusNVRAM : SplusStructureBase
{

    public SplusNVRAM( SplusObject __caller__ ) : base ( __caller__ ) {}
};    
    /// <summary>
    /// These wrappers turn the bool results of the base event and mutex calls into 1 or 0.
    /// </summary>
    public class __CEvent__ : CEvent
    {
        public __CEvent__() {}
        public new void Close() { base.Close(); }
        public new int Reset() { return base.Reset() ? 1 : 0; }
        public new int Set() { return base.Set() ? 1 : 0; }
        public new int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
    }
    public class __CMutex__ : CMutex
    {
        public __CMutex__() {}
        public new void Close() { base.Close(); }
        public new void ReleaseMutex() { base.ReleaseMutex(); }
        public new int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
    }
    
}
}
