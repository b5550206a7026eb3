/*
 * Converts a 16-bit analog level into a percentage with two decimal places, split across two
 * analog outputs. Initialization creates the input and both outputs, registers each one by index,
 * and attaches the change handler to the input. After that, each change of the input runs the
 * handler. The handler rescales the value to hundredths of a percent and writes the whole and
 * fractional parts, keeping no state between changes.
 */
using System;
using Crestron.SimplSharp;
using Crestron.Logos.SplusObjects;

namespace UserModule_SE_1200_TAKE_BAR_PROCESSOR
{
    public class UserModuleClass_SE_1200_TAKE_BAR_PROCESSOR : SplusObject
    {
        #pragma warning disable 162
        
        /// <summary>
        /// Inputs and outputs are indexed separately, so input 0 and whole output 0 do not clash.
        /// </summary>
        private const uint TAKEBARIN__AnalogSerialInput__ = 0;
        private const uint TAKEBAROUT_WHOLE__AnalogSerialOutput__ = 0;
        private const uint TAKEBAROUT_FRACTION__AnalogSerialOutput__ = 1;
        
        private AnalogInput TAKEBARIN;
        private AnalogOutput TAKEBAROUT_WHOLE;
        private AnalogOutput TAKEBAROUT_FRACTION;
        
        private SplusNVRAM _SplusNVRAM;
        
        /// <summary>
        /// Rescales 0..65535 to 0..10000 hundredths of a percent, truncating any remainder.
        /// Example: 1000 gives 10000000/65535 = 152, so the whole output is 1 and the fraction
        /// output is 52. At the top, 65535 gives 10000, so the outputs are 100 and 0.
        /// </summary>
        private object TAKEBARIN_OnChange_0 ( object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode( __SignalEventArg__ );
                
                
                __context__.SourceCodeLine = 180;
                ushort SCALED;
                // The ushort is widened to int before multiplying, and the largest product,
                // 655350000, fits in an int.
                SCALED = (ushort) ( (TAKEBARIN  .UshortValue * 10000) / 65535 ) ; 
                __context__.SourceCodeLine = 182;
                TAKEBAROUT_WHOLE  .Value = (ushort) ( (SCALED / 100) ) ; 
                __context__.SourceCodeLine = 183;
                // Taking Mod by 100 of a value no greater than 10000 keeps the fraction within
                // 0..99.
                TAKEBAROUT_FRACTION  .Value = (ushort) ( Mod( SCALED , 100 ) ) ; 
                
                
            }
            catch ( System.Exception __exception__ )
            {
            // Any exception is passed to ObjectCatchHandler, and the finally step runs either way.
            ObjectCatchHandler( __exception__ );
            }
            finally
            {
            ObjectFinallyHandler( __SignalEventArg__ );
            }
            return this;
            
        }
        
    private static CCriticalSection g_criticalSection = new CCriticalSection();
    

public override void LogosSplusInitialize()
    {
        SocketInfo __socketinfo__ = new SocketInfo( 1, this );
        InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName;
        _SplusNVRAM = new SplusNVRAM( this );
        
        TAKEBARIN = new AnalogInput( TAKEBARIN__AnalogSerialInput__, this );
        m_AnalogInputList.Add( TAKEBARIN__AnalogSerialInput__, TAKEBARIN );
        
        TAKEBAROUT_WHOLE = new AnalogOutput( TAKEBAROUT_WHOLE__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( TAKEBAROUT_WHOLE__AnalogSerialOutput__, TAKEBAROUT_WHOLE );
        
        TAKEBAROUT_FRACTION = new AnalogOutput( TAKEBAROUT_FRACTION__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( TAKEBAROUT_FRACTION__AnalogSerialOutput__, TAKEBAROUT_FRACTION );
        
        
        
        
        
        // The handler is attached only after the input exists and both outputs are registered, so
        // the first change can write both outputs.
        TAKEBARIN.OnAnalogChange.Add( new InputChangeHandlerWrapper( TAKEBARIN_OnChange_0, false ) );
        
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        NVRAM = _SplusNVRAM;
        
    }
    
    public override void LogosSimplSharpInitialize()
    {
        
        
    }
    
    public UserModuleClass_SE_1200_TAKE_BAR_PROCESSOR ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) 
        { 
        } 
        /// <summary>
        /// Returns 1 for null and 0 otherwise, as an integer flag instead of a bool.
        /// </summary>
        public int IsNull ( object obj )
        {
        if ( (obj == null) )
            { 
            return 1; 
            }
            
        else 
            { 
            return 0; 
            }
            
        }
        
        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
        
            public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
            
            
        }
        
        /// <summary>
        /// The wrapper methods turn the base class's bool results into 1 or 0.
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
