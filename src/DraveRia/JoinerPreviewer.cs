/*
 * Streams preview images of one joiner from a peer and draws them on an ImageCanvas. Init opens a
 * one-to-one message and data exchange through the playback controller, blocks until its callback
 * signals, and then registers OnDataEvent2 with the data service to receive incoming blocks.
 * StartPreview, Refresh and the one-second timer send the same GetPreview2 request, carrying the
 * canvas size and the exchange IDs. Incoming bytes are put back together on the application
 * dispatcher as an 8-byte length header followed by body blocks of at most 32768 bytes. Once the
 * body is complete it is rendered and the state returns to Start, which lets the next request go
 * out. Init must succeed before StartPreview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using NSSModel;
using IxroVo;

namespace DraveRia
{
    class JoinerPreviewer
    {        
        /// <summary>
        /// OnOpenMsgDataExchangeReturn sets this event so that Init, which waits on it, can read
        /// the working fields the callback filled in. Because it is an AutoResetEvent, each wait
        /// consumes one signal.
        /// </summary>
        AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);

        /// <summary>
        /// Bytes gathered so far for the current header or body block, and the size that block must
        /// reach before it is processed.
        /// </summary>
        long m_BufferOffset;
        long m_BufferLength;
        /// <summary>
        /// Body bytes already appended to m_ReadStream, and the total body size read from the
        /// header.
        /// </summary>
        long m_DataOffset;
        long m_DataLen;        

        /// <summary>
        /// Upper bound on one body block; a longer image arrives as several blocks.
        /// </summary>
        const int kFileReceiveOperationBufferSize = 32768;

        PMPBCManaged m_PlaybackController;
        PMPlayerManaged m_Player;
        DataServiceManaged m_DataService;

        public string m_JoinerID;
        uint m_MsgExchangeID;
        uint m_DataExchangeID;
        uint m_DataTicket;
        /// <summary>
        /// Filled by the command callbacks. Init copies the working IDs into m_MsgExchangeID and
        /// m_DataExchangeID only when m_WorkingResult is not negative, so a failed open leaves the
        /// stored IDs untouched.
        /// </summary>
        int m_WorkingResult;
        uint m_WorkingMsgExchangeID;
        uint m_WorkingDataExchangeID;

        ImageCanvas m_Canvas;
        bool m_bRunning;
        DispatcherTimer m_Timer;
        /// <summary>
        /// 0 polls with a one-second DispatcherTimer and 1 lets the caller ask for images through
        /// Refresh; with any other value only the request made by StartPreview is sent.
        /// </summary>
        int m_RefreshScheme;

        /// <summary>
        /// Start means no image is in flight. The first data block of a new image resets the
        /// buffers, and requests are sent only while the state is Start.
        /// </summary>
        FileReceiveState m_ReceiveState;
        /// <summary>
        /// m_ReadStream collects the body of the current image; m_BufferStream holds the pieces of
        /// one block until that block is complete.
        /// </summary>
        MemoryStream m_ReadStream;
        MemoryStream m_BufferStream;

        public JoinerPreviewer(
            string      JoinerID,
            PMPlayerManaged Player, 
            PMPBCManaged PlaybackController)
        {
            this.m_Player = Player;
            this.m_PlaybackController = PlaybackController;
            this.m_JoinerID = JoinerID;
        }

        /// <summary>
        /// Returns false when the exchange open reports a negative error code, when the data
        /// service cannot be obtained, or when registering the receiver yields ticket 0.
        /// </summary>
        public bool Init()
        {
            bool    Result = true;
            string  strServiceName = "PlayerService_DataService";
            Dictionary<string, object> InData = new Dictionary<string, object>();

            // Asks for a one-to-one exchange with exactly this joiner.
            InData["ExchangeType"] = (int)PMMsgDataExchangeType.kOne2One;
            InData["JoinerCount"] = 1;
            InData["JoinerID_0"] = this.m_JoinerID;

            // Cleared before the command so that IDs from an earlier call are not taken when the
            // callback does not supply them.
            this.m_WorkingResult = 0;
            this.m_WorkingMsgExchangeID = 0;
            this.m_WorkingDataExchangeID = 0;
            this.m_PlaybackController.Command(
                "PM_PBC_CMD_OpenMsgDataExchange", 
                InData, 
                OnOpenMsgDataExchangeReturn);
            
            // The wait has no time limit, so Init returns only after that callback has run.
            NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
            if(this.m_WorkingResult < 0)
            {
                Result = false;
                return Result;
            }
            
            this.m_MsgExchangeID = this.m_WorkingMsgExchangeID;
            this.m_DataExchangeID = this.m_WorkingDataExchangeID;
            
            Object DataService = null;
            Result = this.m_PlaybackController.GetServiceProvider(strServiceName, ref DataService);
            if(Result == false)
            {
                return false;
            }
            this.m_DataService = (DataServiceManaged)DataService;
            // OnDataEvent2 receives every data event from the service. The ticket identifies this
            // receiver as RxTicket in each preview request, and because it is unsigned the check
            // rejects only 0.
            this.m_DataTicket = this.m_DataService.RegisterDataReceiver(0, OnDataEvent2);
            if(this.m_DataTicket <= 0)
            {
                return false;
            }
            return Result;
        }

        /// <summary>
        /// Asking again for the same canvas while running returns true and sends nothing. A
        /// different canvas stops the current preview first, so its timer is stopped before a new
        /// one may be created.
        /// </summary>
        public bool StartPreview(ImageCanvas Canvas, int RefreshScheme)
        {
            if(this.m_bRunning)
            {
                if(this.m_Canvas == Canvas)
                {
                    return true;
                }
                
                this.StopPreview();
            }

            m_Canvas = Canvas;
            this.m_RefreshScheme = RefreshScheme;

            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData["Width"] = this.m_Canvas.Width;
            InData["Height"] = this.m_Canvas.Height;
            InData["Quality"] = 5;            
            InData["RxTicket"] = m_DataTicket;
            InData["ExchangeID"] = m_DataExchangeID;

            bool Result = m_PlaybackController.IssueCommand2Peer(
                "PM_DTS_CMD_GetPreview2", 
                InData,
                OnGetPreviewReturn,
                m_MsgExchangeID);

            // The state is set only when the request was accepted; a failed request still marks
            // the preview as running, and the method returns false.
            if(Result)
            {
                m_ReceiveState = FileReceiveState.kFileReceiveOperationStateStart;
            }

            if(this.m_RefreshScheme == 0)
            {
                m_Timer = new DispatcherTimer();
                m_Timer.Tick += new EventHandler(OnTimedEvent);
                // The timer ticks every second on the dispatcher of the thread that created it.
                m_Timer.Interval = new TimeSpan(0, 0, 1);
                m_Timer.Start();
            }

            this.m_bRunning = true;

            return Result;
        }

        /// <summary>
        /// Stops the timer and clears m_bRunning before handing the canvas a null stream. Data
        /// events that arrive afterwards are then dropped by their m_bRunning checks instead of
        /// being drawn.
        /// </summary>
        public void StopPreview()
        {
            if(this.m_bRunning == false) return;

            if(this.m_Timer != null)
            {
                this.m_Timer.Stop();
                this.m_Timer = null;
            }
            this.m_bRunning = false;
            MemoryStream stream = null;
            this.m_Canvas.Render(ref stream);
        }

        /// <summary>
        /// Works only for scheme 1 and only while running. It returns false without sending when
        /// the preview is stopped, uses another scheme, or is still receiving an image.
        /// </summary>
        public bool Refresh()
        {
            if(this.m_bRunning == false) return false;

            if(this.m_RefreshScheme != 1)
            {
                return false;
            }
            // An image still arriving is not cut off by asking for the next.
            if(m_ReceiveState != FileReceiveState.kFileReceiveOperationStateStart)
            {
                return false;
            }

            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData["Width"] = this.m_Canvas.Width;
            InData["Height"] = this.m_Canvas.Height;
            InData["Quality"] = 5;
            InData["RxTicket"] = m_DataTicket;
            InData["ExchangeID"] = m_DataExchangeID;

            bool Result = m_PlaybackController.IssueCommand2Peer(
                "PM_DTS_CMD_GetPreview2", 
                InData,
                OnGetPreviewReturn,
                m_MsgExchangeID);

            if(Result)
            {
                m_ReceiveState = FileReceiveState.kFileReceiveOperationStateStart;
            }

            return Result;
        }

        /// <summary>
        /// Runs when the open command finishes. It records the error code and, on success, the
        /// exchange IDs, then sets the event that Init waits on.
        /// </summary>
        void OnOpenMsgDataExchangeReturn(
            Dictionary<string, object> InData, 
            Dictionary<string, object> OutData)
        {
            this.m_WorkingResult = (int)InData["ErrorCode"];
            if(this.m_WorkingResult >= 0)
            {
                //Get MSG and DATA exchange ids released by client after exchange opening is done...
                object msgExchangeID = InData["MsgExchangeID"];
                object dataExchangeID = InData["DataExchangeID"];

                // The data exchange ID is taken only when a message exchange ID came with it;
                // otherwise both working IDs stay 0.
                if(msgExchangeID != null)
                {
                    this.m_WorkingMsgExchangeID = (uint)msgExchangeID;
                    if(dataExchangeID != null)
                    {
                        this.m_WorkingDataExchangeID = (uint)dataExchangeID;
                    }
                }
            }

            this.m_CMDReturnEvent.Set();
        }

        /// <summary>
        /// Treats each received data block as a complete image, with no header and no reassembly.
        /// </summary>
        private void OnDataEvent(Dictionary<string, object> InData)
        {            
            if(m_bRunning == false)
            {
                return;
            }
            
            uint ticket = (uint)InData["Ticket"];
            uint dataEvent = (uint)InData["Event"];            

            switch(dataEvent)
            {
                //We have received data transmited from joiner.
                case 0x0002:
                {
                    uint dataLen = (uint)InData["DataLen"];
                    byte[] byteBuffer = new byte[dataLen];

                    IntPtr ptr = (IntPtr)InData["Data"];

                    Marshal.Copy(ptr, byteBuffer, 0, (int)dataLen);

                    MemoryStream stream = new MemoryStream();
                    stream.Write(byteBuffer, 0, byteBuffer.Count());
                    stream.Position = 0;

                    // The bytes are copied into a managed array on the event thread and only the
                    // drawing goes to the dispatcher. Running is checked again there because
                    // StopPreview may have run in between.
                    Application.Current.Dispatcher.Invoke(new Action(() => 
                    {
                        if(m_bRunning == false)
                        {
                            return;
                        }

                        m_Canvas.Render(ref stream);
                    }), System.Windows.Threading.DispatcherPriority.Render);
                    break;
                }
                case 0x0008:
                {
                    break;
                }
                case 0x0004:
                {
                    break;
                }
                case 0x0010:
                {
                    break;
                }
                case 0x0001:
                case 0x0003:
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Receiver registered in Init. Event 0x0002 carries a block of bytes, and every other
        /// event value is ignored.
        /// </summary>
        private void OnDataEvent2(Dictionary<string, object> InData)
        {
            if (m_bRunning == false)
            {
                return;
            }

            uint ticket = (uint)InData["Ticket"];
            uint dataEvent = (uint)InData["Event"];

            switch (dataEvent)
            {

                case 0x0002:
                    {
                        // Invoke is synchronous, so the caller waits until the block has been
                        // copied from the Data pointer and processed on the dispatcher thread.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            uint dataLen = (uint)InData["DataLen"];

                            // A block that arrives in state Start begins a new image: the counters
                            // and streams are reset and the next 8 bytes are expected as the
                            // header.
                            if (m_ReceiveState == FileReceiveState.kFileReceiveOperationStateStart)
                            {
                                m_BufferOffset = 0;
                                m_BufferLength = 0;
                                m_DataOffset = 0;

                                m_ReadStream = new MemoryStream();
                                m_BufferStream = new MemoryStream();

                                m_BufferLength = 8;
                                m_ReceiveState = FileReceiveState.kFileReceiveOperationStateHeader;
                            }
                            
                            if (dataLen < 0)
                            {
                                return;
                            }
                            

                            if(dataLen == 0)
                            {
                                return;
                            }

                            m_BufferOffset += dataLen;
    
                            byte[] byteBuffer = new byte[dataLen];

                            IntPtr ptr = (IntPtr)InData["Data"];
                            
                            Marshal.Copy(ptr, byteBuffer, 0, (int)dataLen);
                            // A header or body block may come in several data events.
                            m_BufferStream.Write(byteBuffer, 0, byteBuffer.Length);

                            // A block is processed only when the bytes gathered equal the expected
                            // size exactly. The gathered bytes are then taken out and the buffer
                            // is emptied for the next block.
                            if (m_BufferOffset == m_BufferLength)
                            {
                                m_BufferOffset = 0;
                                byteBuffer = m_BufferStream.ToArray();
                                m_BufferStream.SetLength(0);

                                switch (m_ReceiveState)
                                {
                                    default:
                                        break;

                                    case FileReceiveState.kFileReceiveOperationStateHeader:
                                        // After the header or a body block, SetupNextReceiveBuffer
                                        // chooses the next expected size and state.
                                        this.ProcessHeaderBuffer(byteBuffer);
                                        this.SetupNextReceiveBuffer();
                                        break;

                                    case FileReceiveState.kFileReceiveOperationStateBody:
                                        this.ProcessBodyBuffer(byteBuffer);
                                        this.SetupNextReceiveBuffer();
                                        break;

                                    case FileReceiveState.kFileReceiveOperationStateTrailer:
                                        this.ProcessTrailerBuffer(byteBuffer);
                                        break;                    
                               }
                            }
                        } ), System.Windows.Threading.DispatcherPriority.Render);                        
                    }
                    break;
                case 0x0008:
                    {
                        break;
                    }
                case 0x0004:
                    {
                        break;
                    }
                case 0x0010:
                    {
                        break;
                    }
                case 0x0001:
                case 0x0003:
                default:
                    break;

            }
        }

        /// <summary>
        /// The 8 header bytes hold a big-endian length: BitConverter reads them in machine order,
        /// and NetworkToHostOrder swaps them on little-endian hosts. For example, 00 00 00 00 00 01
        /// 11 70 gives 70000.
        /// </summary>
        private void ProcessHeaderBuffer(byte[] byteBuffer)
        {
            ulong longNumber = System.BitConverter.ToUInt64(byteBuffer, 0);
            m_DataLen = IPAddress.NetworkToHostOrder((long)longNumber);
            m_DataOffset = 0;
        }

        /// <summary>
        /// Adds m_BufferLength, which equals the block's length because a block is handed over only
        /// once it reaches exactly that size.
        /// </summary>
        private void ProcessBodyBuffer(byte[] byteBuffer)
        {
            m_ReadStream.Write(byteBuffer, 0, byteBuffer.Count());
            
            m_DataOffset += m_BufferLength;
        }

        private void ProcessTrailerBuffer(byte[] byteBuffer)
        {
        }

        /// <summary>
        /// Example for a 70000-byte body: after the header 70000 bytes are needed, capped to 32768.
        /// After each body block m_DataOffset goes to 32768 and then 65536, which leaves 4464 for
        /// the last block, and at 70000 the image is rendered. A header length of zero or less
        /// renders the empty stream at once.
        /// </summary>
        private void SetupNextReceiveBuffer()
        {
            if (m_DataOffset < m_DataLen)
            {

                long nNeed = m_DataLen - m_DataOffset;

                if (nNeed > kFileReceiveOperationBufferSize)
                {
                    nNeed = kFileReceiveOperationBufferSize;
                }
                    
                m_BufferLength = nNeed;
                m_ReceiveState = FileReceiveState.kFileReceiveOperationStateBody;
            }
            else
            {
                m_ReceiveState = FileReceiveState.kFileReceiveOperationStateTrailer;

                // When the preview has stopped, nothing is drawn and the state stays Trailer until
                // a StartPreview request is accepted.
                if (m_bRunning == false)
                    return;

                // Rewinds the assembled image so the canvas reads it from the beginning.
                m_ReadStream.Position = 0;
                m_Canvas.Render(ref m_ReadStream);
                                                                  
                m_BufferOffset = 0;
                m_BufferLength = 0;
                m_DataOffset = 0;

                // Back in Start, the next timer tick or Refresh may ask for another image, and the
                // next data block resets the streams.
                m_ReceiveState = FileReceiveState.kFileReceiveOperationStateStart;
            }
        }

        /// <summary>
        /// Only records and logs the error code; a failed request leaves the receive state as it
        /// was.
        /// </summary>
        private void OnGetPreviewReturn(
            Dictionary<string, object> InData, 
            Dictionary<string, object> OutData)
        {
            this.m_WorkingResult = (int)InData["ErrorCode"];

            if(m_WorkingResult < 0)
            {
                Console.WriteLine("GetPreview return failed!!!");
            }
        }

        /// <summary>
        /// Timer tick for scheme 0; sends the same request as StartPreview.
        /// </summary>
        private void OnTimedEvent(Object sender, EventArgs e)
        {
            // An image still arriving is not cut off by asking for the next.
            if(m_ReceiveState != FileReceiveState.kFileReceiveOperationStateStart)
            {
                return;
            }
            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData["Width"] = this.m_Canvas.Width;
            InData["Height"] = this.m_Canvas.Height;
            InData["Quality"] = 5;            
            InData["RxTicket"] = m_DataTicket;
            InData["ExchangeID"] = m_DataExchangeID;

            bool Result = m_PlaybackController.IssueCommand2Peer(
                "PM_DTS_CMD_GetPreview2", 
                InData,
                OnGetPreviewReturn,
                m_MsgExchangeID);

            if(Result)
            {
                m_ReceiveState = FileReceiveState.kFileReceiveOperationStateStart;
            }
        }
    };
}
