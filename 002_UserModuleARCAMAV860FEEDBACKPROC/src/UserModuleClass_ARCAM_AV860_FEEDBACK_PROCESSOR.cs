/*
 * Splits each reply string arriving on RESPONSE into a code byte and a payload, and routes the
 * payload to one of eight string outputs. LogosSplusInitialize creates the single input and the
 * outputs with their indices, then hooks RESPONSE_OnChange_0 to the input's change event. Each
 * change calls GETRESPONSE with the current input text. GETRESPONSE reads the code from byte 3 and
 * the payload length from byte 5, copies that many bytes starting at byte 6 into a fresh buffer,
 * and chooses the output by the code. No reply data is kept between calls.
 */
using System;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp; 
using Amib.Threading;


namespace UserModule_ARCAM_AV860_FEEDBACK_PROCESSOR
{
	public class UserModuleClass_ARCAM_AV860_FEEDBACK_PROCESSOR : SplusObject
	{
		static CCriticalSection g_criticalSection = new CCriticalSection();
		
		
		StringInput RESPONSE;
		StringOutput FM_GENRE;
		StringOutput RDS_INFORMATION;
		StringOutput DAB_STATION;
		StringOutput PROGRAM_TYPE_CATEGORY;
		StringOutput DLS_PDT_INFORMATION;
		StringOutput PRESET_DETAILS;
		StringOutput NETWORK_PLAYBACK_STATUS;
		StringOutput INPUT_NAME;
		/// <summary>
		/// NVRAM structure with no members; LogosSplusInitialize creates it and assigns it to the
		/// base NVRAM property.
		/// </summary>
		[SplusStruct(-1, true, false)]
		public class SplusNVRAM : SplusStructureBase
		{
		
			public SplusNVRAM( SplusObject __caller__ ) : base ( __caller__ ){}
			
		}
		
		SplusNVRAM _SplusNVRAM = null;
		
		/// <summary>
		/// Wraps CEvent so its bool results come back as 1 or 0, the integer truth values S+ code
		/// works with.
		/// </summary>
		public class __CEvent__ : CEvent
		{
			public __CEvent__() {}
			public void Close() { base.Close(); }
			public int Reset() { return base.Reset() ? 1 : 0; } 
			public int Set() { return base.Set() ? 1 : 0; }
			public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; } 
		}
		
		/// <summary>
		/// Same wrapping for CMutex; WaitForMutex returns 1 when the mutex is acquired and 0
		/// otherwise.
		/// </summary>
		public class __CMutex__ : CMutex
		{
			public __CMutex__() {}
			public void Close() { base.Close(); }
			public void ReleaseMutex() { base.ReleaseMutex(); }
			public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; } 
		}
		private void GETRESPONSE (  SplusExecutionContext __context__, CrestronString RESPONSE__DOLLAR__ ) 
			{
			ushort SRCTEMP = 0;
			ushort END = 0;
			ushort I = 0;
			CrestronString TEMP;
			// Built anew on each call, so text from an earlier reply never carries over; it holds
			// at most 128 characters.
			TEMP  = new CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 128, this );
			
			
			__context__.SourceCodeLine = 64;
			// Byte 3 carries the code that the switch below uses to pick the output.
			SRCTEMP = (ushort) ( Byte( RESPONSE__DOLLAR__ , (int)( 3 ) ) ) ; 
			__context__.SourceCodeLine = 65;
			// Byte 5 gives how many payload bytes follow. For example, a value of 7 makes the loop
			// copy bytes 6 through 12.
			END = (ushort) ( Byte( RESPONSE__DOLLAR__ , (int)( 5 ) ) ) ; 
			__context__.SourceCodeLine = 67;
			// END is a single byte, at most 255, so this bound tops out at 260 and cannot wrap the
			// ushort.
			ushort __FN_FOREND_VAL__1 = (ushort)( END + 5 ); 
			ushort __FN_FORSTEP_VAL__1 = (ushort)1;
			// The step is fixed at 1, so only the ascending test applies. With END 0 the bound is
			// 5, the body never runs and TEMP stays empty.
			for ( I  = (ushort) 6; (__FN_FORSTEP_VAL__1 > 0)  ? ( (I  >= 6) && (I  <= __FN_FOREND_VAL__1) ) : ( (I  <= 6) && (I  >= __FN_FOREND_VAL__1) ) ; I  += (ushort)__FN_FORSTEP_VAL__1) 
				{
				__context__.SourceCodeLine = 68;
				// Appends each byte as one character, so binary values in the payload pass through
				// unchanged.
				TEMP  .UpdateValue ( TEMP + Functions.Chr (  (int) ( Byte( RESPONSE__DOLLAR__ , (int)( I ) ) )  )  ) ; 
				__context__.SourceCodeLine = 67;
				}
			
			__context__.SourceCodeLine = 70;
			// A code with no case, such as 4, leaves every output untouched. A listed code with an
			// empty payload sends an empty string to its output.
			switch ((int)SRCTEMP)
			
				{ 
				case ( 3 ) : 
					{
					__context__.SourceCodeLine = 74;
					FM_GENRE  .UpdateValue ( TEMP ) ; 
					
					}
					
					break; 
				case ( 18 ) : 
					{
					__context__.SourceCodeLine = 78;
					RDS_INFORMATION  .UpdateValue ( TEMP ) ; 
					
					}
					
					break; 
				case ( 24 ) : 
					{
					__context__.SourceCodeLine = 82;
					DAB_STATION  .UpdateValue ( TEMP ) ; 
					
					}
					
					break; 
				case ( 25 ) : 
					{
					__context__.SourceCodeLine = 86;
					PROGRAM_TYPE_CATEGORY  .UpdateValue ( TEMP ) ; 
					
					}
					
					break; 
				case ( 26 ) : 
					{
					__context__.SourceCodeLine = 90;
					DLS_PDT_INFORMATION  .UpdateValue ( TEMP ) ; 
					
					}
					
					break; 
				case ( 27 ) : 
					{
					__context__.SourceCodeLine = 94;
					PRESET_DETAILS  .UpdateValue ( TEMP ) ; 
					
					}
					
					break; 
				case ( 28 ) : 
					{
					__context__.SourceCodeLine = 98;
					NETWORK_PLAYBACK_STATUS  .UpdateValue ( TEMP ) ; 
					
					}
					
					break; 
				case ( 32 ) : 
					{
					__context__.SourceCodeLine = 102;
					INPUT_NAME  .UpdateValue ( TEMP ) ; 
					
					}
					
					break; 
				} 
			
			
			}
			
		/// <summary>
		/// Runs on every change of RESPONSE. The catch hands exceptions to ObjectCatchHandler, and
		/// the finally runs ObjectFinallyHandler even when GETRESPONSE throws.
		/// </summary>
		object RESPONSE_OnChange_0 ( Object __EventInfo__ )
		
			{
			SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
			try
			{
				SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
				__context__.SourceCodeLine = 117;
				GETRESPONSE (  __context__, RESPONSE  ) ; 
				
			
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __SignalEventArg__ ); }
			return this;
			
		}
		
	/// <summary>
	/// Makes only the standard start call; all the work is driven by the RESPONSE change event.
	/// </summary>
	public override object FunctionMain (  object __obj__ ) 
	    { 
		    try
		    {
		        SplusFunctionMainStartCode();
		        
		
		    }
		    catch(Exception e) { ObjectCatchHandler(e); }
		    finally { ObjectFinallyHandler(); }
		    return __obj__;
	    }
	    
	public override void LogosSplusInitialize()
	    {
	    	SocketInfo __socketinfo__ = new SocketInfo( 1, this );
	    	InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName;
	    	
	    	_SplusNVRAM = new SplusNVRAM(this); 
	    	
	    	// Accepts up to 128 characters, the same size as the TEMP buffer in GETRESPONSE.
	    	RESPONSE = new StringInput( 0, 128, this );
	    	m_StringInputList.Add( 0, RESPONSE );
	    	
	    	// These indices, 0 to 7, set the output order. GETRESPONSE refers to the fields
	    	// directly, so it does not depend on these numbers.
	    	FM_GENRE = new StringOutput( 0, this );
	    	m_StringOutputList.Add( 0, FM_GENRE );
	    	RDS_INFORMATION = new StringOutput( 1, this );
	    	m_StringOutputList.Add( 1, RDS_INFORMATION );
	    	DAB_STATION = new StringOutput( 2, this );
	    	m_StringOutputList.Add( 2, DAB_STATION );
	    	PROGRAM_TYPE_CATEGORY = new StringOutput( 3, this );
	    	m_StringOutputList.Add( 3, PROGRAM_TYPE_CATEGORY );
	    	DLS_PDT_INFORMATION = new StringOutput( 4, this );
	    	m_StringOutputList.Add( 4, DLS_PDT_INFORMATION );
	    	PRESET_DETAILS = new StringOutput( 5, this );
	    	m_StringOutputList.Add( 5, PRESET_DETAILS );
	    	NETWORK_PLAYBACK_STATUS = new StringOutput( 6, this );
	    	m_StringOutputList.Add( 6, NETWORK_PLAYBACK_STATUS );
	    	INPUT_NAME = new StringOutput( 7, this );
	    	m_StringOutputList.Add( 7, INPUT_NAME );
	    	
	    	
	    	// Without this registration no reply would ever reach GETRESPONSE.
	    	RESPONSE.OnSerialChange.Add( new InputChangeHandlerWrapper( RESPONSE_OnChange_0, false ) );
	    	
	    	_SplusNVRAM.PopulateCustomAttributeList( true );
	    	
	    	NVRAM = _SplusNVRAM;
	    	
	    }
	    
	public override void LogosSimplSharpInitialize()
	    {
	    
	    }
	    
	public UserModuleClass_ARCAM_AV860_FEEDBACK_PROCESSOR ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType  ) : base( InstanceName, ReferenceID , nEncodingType) {}
	    
	
	/// <summary>
	/// Returns 1 for null and 0 otherwise, giving an integer truth value in the same style as the
	/// wrappers above.
	/// </summary>
	public int IsNull (  object obj )
	{
	if ( obj == null )
	return 1;
	else
	return 0;
	
	   
	}
	
}
}
