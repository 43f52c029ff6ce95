/*
 * Runs every call to a COM agent object on one background STA thread and exposes those calls as
 * blocking methods on a single shared engine. Each public method packs its arguments into a
 * request object, adds it to the first of three blocking collections and waits on that request's
 * own event. The worker loop in EngineCall takes one request at a time, creates the agent if it
 * has none, runs the matching agent method, writes the status and results back into the request
 * and signals it. A failure in a case is logged and, unless silent, shown in a dialog from the
 * worker thread; the worker then drops its agent reference so the next request creates a new one.
 * Callers copy the results into their out parameters and log anything that throws on their own
 * side.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Runtime.InteropServices;
using FileDirect.ViewModels.SupportClasses;

namespace VELTAREX
{
    public sealed class VELTAREXEngine
    {
        /// <summary>
        /// Tag passed as the second argument to every Utils.WriteLog call in this class, so entries
        /// from the worker and from the calling threads share one label.
        /// </summary>
        private const string FILE_INFO = "Engine.cs";
        /// <summary>
        /// Each value selects one case in the worker's switch. A new value needs its own case there
        /// and a public method that queues it. A value with no case leaves the request untouched,
        /// so the caller wakes with EngineCallResult still 0, which equals STATUS_SUCCESS, and with
        /// its Result slots still at whatever defaults it set.
        /// </summary>
        public enum EngineMethod
        {
            GetLinkCount,
            GetLink,
            AddLink,
            ChangeLink,
            ChangeLinkWithoutPassword,
            DeleteLink,
            IsLinked,
            GetSettings,
            SetSettings,
            SetDefaultSettings
        }

        /// <summary>
        /// One request and its reply in a single object shared by two threads. The calling thread
        /// fills Method, the Parameter slots, bSilent and any default Results before queuing it.
        /// The worker writes EngineCallResult, the Result slots and Exception, then sets
        /// EngineThreadSignal. The caller reads nothing back until its wait on that event returns,
        /// and that wait orders the worker's writes before the caller's reads.
        /// </summary>
        private class EngineCallParameter
        {
            public EngineCallParameter() { }
            public EngineMethod Method;
            /// <summary>
            /// Slots hold boxed values, and the worker unboxes them with exact-type casts. Each
            /// public method must therefore box the same type the matching case casts to. For
            /// example, AddLink stores ulExpirationDate as uint in Parameter3, and the case casts
            /// Parameter3 back with (uint); boxing an int there would make that cast throw
            /// InvalidCastException.
            /// </summary>
            public object Parameter1;
            public object Parameter2;
            public object Parameter3;
            public object Parameter4;
            public object Parameter5;
            public object Parameter6;
            public object Parameter7;
            /// <summary>
            /// Zero until the worker writes it. It then holds STATUS_SUCCESS, STATUS_UNSUCCESSFUL
            /// after a caught exception, or the status the agent returned through an out argument
            /// bound directly to this field.
            /// </summary>
            public uint EngineCallResult;
            /// <summary>
            /// Result slots are typed by case: GetLinkCount puts a uint in Result1, the link cases
            /// put a FILEDIRECT_LINK there, and GetSettings fills all seven in the order of its out
            /// parameters.
            /// </summary>
            public object Result1;
            public object Result2;
            public object Result3;
            public object Result4;
            public object Result5;
            public object Result6;
            public object Result7;
            public Exception Exception;
            /// <summary>
            /// When true, the worker still logs the failure and records it on the request, but
            /// shows no dialog.
            /// </summary>
            public bool bSilent;
            /// <summary>
            /// Created unsignaled, one per request, so the caller's wait blocks until the worker
            /// calls Set. Because the event is auto-reset, that single Set releases the one waiting
            /// caller.
            /// </summary>
            public AutoResetEvent EngineThreadSignal = new AutoResetEvent(false);
        }
        /// <summary>
        /// Status values compared with what the agent returns. STATUS_SUCCESS is 0, which is also
        /// the default of EngineCallResult.
        /// </summary>
        public static uint STATUS_SUCCESS = 0;
        public static uint STATUS_UNSUCCESSFUL = 0xC0000001;
        public static uint STATUS_OBJECT_NAME_NOT_FOUND = 0xC0000034;
        /// <summary>
        /// The IsLinked case treats this status as a normal outcome and shows no dialog for it.
        /// </summary>
        public static uint ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// Compared with COMException.ErrorCode after a cast to int. In an unchecked context that
        /// cast keeps the bit pattern, so 0x800706BA becomes -2147481926, the signed value
        /// ErrorCode reports.
        /// </summary>
        public static uint ERROR_RPC_SERVER_UNAVAILABLE = 0x800706BA;
        /// <summary>
        /// Threshold that decides how a nonzero agent status becomes text. A status above 12000,
        /// such as 12002, is looked up in Winhttp.dll through FormatMessageClass. 12000 itself and
        /// anything below it go to Win32Exception instead.
        /// </summary>
        public static uint WINHTTP_ERROR_BASE = 12000; 
        public static uint FALSE = 0;
        public static uint TRUE = 1;
        /// <summary>
        /// Lock object that guards only the creation of the single instance.
        /// </summary>
        static object syncRoot = new object();
        /// <summary>
        /// Volatile so that the unlocked first check in Instance sees a reference another thread
        /// has already published rather than a stale null.
        /// </summary>
        static volatile VELTAREXEngine instance;

        /// <summary>
        /// Reached only through Instance, so one worker thread is started per engine. The thread
        /// runs EngineCall with this engine, which it needs only to show dialogs; all queue and
        /// agent state it touches is static.
        /// </summary>
        private VELTAREXEngine()
        {

            try
            {
                _engineThread =
                    new Thread(
                        delegate ()
                            {
                                EngineCall(this);
                            }
                        );
                // The apartment state must be set before Start, because a started thread rejects
                // the change. The agent object is then created inside this STA thread, and every
                // call into it is made from that same thread.
                _engineThread.SetApartmentState(System.Threading.ApartmentState.STA);
                // Background, so the endless request loop does not keep the process alive when the
                // application exits.
                _engineThread.IsBackground = true;
                _engineThread.Start();
            }
            catch (Exception ex) 
            {
                // A failure to create or start the thread is only logged. The constructor still
                // returns, and Instance stores the engine.
                Utils.WriteLog(ex.Message, FILE_INFO);
            }
        }
        /// <summary>
        /// Double-checked locking. The first null test skips the lock once the engine exists. The
        /// second test, inside the lock, stops two threads that both saw null from building two
        /// engines and two worker threads.
        /// </summary>
        public static VELTAREXEngine Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new VELTAREXEngine();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Shows a modal error box built from application resources. The text is the resource for
        /// ResourceKey and, when Extension is given, a line break, the ErrorExtension text, another
        /// line break and the extension detail. This runs on the worker thread, which sets the
        /// request's signal only afterwards, so the waiting caller stays blocked until the user
        /// closes the box.
        /// </summary>
        private void ShowErrorMessage(Object ResourceKey, string Extension)
        {
            // Resources are looked up through the running WPF Application, from the worker thread.
            // Each key must name a string resource, because the result is cast to string.
            string errormsg = (string)System.Windows.Application.Current.FindResource(ResourceKey);
            // Fallback text used when the lookup for the main message yields null.
            if(errormsg == null)
                errormsg = "There was a problem establishing a connection.";
            // A null Extension leaves the message as just the resource text. The worker passes
            // null only for the startup dialog shown on status 1.
            if(Extension != null)
            {
                errormsg += "\r\n";                                                   
                errormsg += (string)System.Windows.Application.Current.FindResource("ErrorExtension");
                errormsg += "\r\n";                
                errormsg += Extension;
            }
            System.Windows.MessageBox.Show(errormsg, (string)System.Windows.Application.Current.FindResource("StrErrorCaption"));
        }

        /// <summary>
        /// Body of the single worker thread. It first creates the agent and checks its status, then
        /// loops forever: it takes one request at a time, runs it against the agent and wakes its
        /// caller. Requests are served strictly one after another, so a slow agent call, the update
        /// check or an open dialog delays every caller queued behind it.
        /// </summary>
        private static void EngineCall(VELTAREXEngine theEngine)
        {
            // The agent is first created here, before the loop starts. When that fails, or a failed
            // case sets EngineCOMServer to null, the loop creates it again.
            if (null == EngineCOMServer)
            {
                try
                {
                    // This is the first statement in the try, so no exception from the creation
                    // below can skip it.
                    _engineRunning = true;

                    // Type.GetTypeFromCLSID resolves the registered COM class and
                    // Activator.CreateInstance creates it. The cast to the agent type throws if
                    // the object does not support that interface, which also lands in the catch
                    // below.
                    EngineCOMServer = (oofdagent.VELTAREXAgent)
                        Activator.CreateInstance(
                            Type.GetTypeFromCLSID(
                                new Guid("E1123812-FB40-4D23-9EE9-872067432086")));
                    //activate the agent object via COM and create the comServerObject

                    uint agentStatus = 0;
                    EngineCOMServer.GetCurrentStatus(ref agentStatus); //0: not initialized, 1: recent initialization failure, 2: successfully initialized
                    Utils.WriteLog("oofdagent status " + agentStatus, FILE_INFO);
                    // Only statuses 2 and 1 trigger anything. Status 0, or any other value, goes
                    // straight to the loop with no update check and no dialog.
                    if (agentStatus == 2) //a previous initialization attempt was successful
                    {
                        // The update check runs on this thread before the loop starts, so any
                        // request queued meanwhile waits until it returns.
                        LiveUpdateHelper updatehelper = new LiveUpdateHelper();
                        updatehelper.CheckForUpdates(0);
                    }
                    else if (agentStatus == 1) //a previous initialization attempt was not successful
                    {
                        // This dialog ignores bSilent, because no request has been taken yet. The
                        // caller of the first request may already be blocked while the dialog is
                        // open.
                        theEngine.ShowErrorMessage("ConnectionProblems", null);
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ex.Message, FILE_INFO);
                    // _engineRunning stays true, so the loop below still takes requests and each
                    // one either creates the agent or fails, and its caller wakes.
                    theEngine.ShowErrorMessage("StrAgentErrorMessage", ex.Message);
                }
            }
            // Declared once outside the loop; TakeFromAny overwrites it on each pass.
            EngineCallParameter item = null;

            while (_engineRunning)
            {
                // Blocks until any of the three collections holds a request, then removes one. The
                // returned index is ignored, since every request carries its own Method and
                // signal. Each collection wraps a ConcurrentQueue, so requests in the same
                // collection come out in the order they were added.
                BlockingCollection<EngineCallParameter>.TakeFromAny(_enginecallQueue, out item);

                try
                {
                    // If creation here throws, no case runs. The outer catch marks the request
                    // unsuccessful and the reference stays null, so the following request tries
                    // again.
                    if (null == EngineCOMServer)
                        EngineCOMServer = (oofdagent.VELTAREXAgent)
                            Activator.CreateInstance(
                                Type.GetTypeFromCLSID(
                                    new Guid("E1123812-FB40-4D23-9EE9-872067432086")));

                    // Each case calls one agent method inside its own try. Its catch logs the
                    // failure, stores the exception and overrides the status with
                    // STATUS_UNSUCCESSFUL. It then shows an RPC or connection dialog unless the
                    // request is silent, and drops the agent. A failed unboxing of a Parameter
                    // slot inside a case's try is caught by that same catch, so it too drops the
                    // agent.
                    switch (item.Method)
                    {
                        case EngineMethod.GetLinkCount:
                        {
                            // Copied into Result1 after the try, so the caller has a boxed uint to
                            // unbox even when the agent call throws.
                            uint count = 0;
                            try
                            {
                                EngineCOMServer.GetLinkCount(out count);
                                // This agent method returns no status, so reaching this line
                                // without an exception counts as success.
                                item.EngineCallResult = STATUS_SUCCESS;
                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                // Only a COMException carries an ErrorCode, so any other exception
                                // type skips the RPC check below.
                                if(ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    // The dialog key depends on how the call failed. An
                                    // RPC-server-unavailable COMException selects RPCProblems;
                                    // every other exception, COM or not, selects
                                    // ConnectionProblems. Both pass the exception message as
                                    // detail.
                                    if (ComEx != null &&
                                                ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                // The agent reference is dropped after any exception from it, so
                                // the next request creates it again.
                                EngineCOMServer = null;
                            }
                            item.Result1 = count;
                            break;
                        }
                        case EngineMethod.GetLink:
                        {
                            try
                            {
                                oofdagent.FILEDIRECT_LINK li = new oofdagent.FILEDIRECT_LINK();
                                // The agent writes its status straight into item.EngineCallResult
                                // through the out argument. Parameter1 must hold a boxed uint, as
                                // GetLink stores it.
                                EngineCOMServer.GetLink((uint)item.Parameter1, out li, out item.EngineCallResult);
                                // Result1 is replaced only on success, so for any other status it
                                // keeps the empty link the caller put there.
                                if (STATUS_SUCCESS == item.EngineCallResult)
                                    item.Result1 = li;
                                else if (!item.bSilent)
                                {
                                    // Unlike the other link cases, GetLink maps every nonzero
                                    // status through Win32Exception, without the Winhttp.dll
                                    // branch.
                                    string errormsg = (new System.ComponentModel.Win32Exception((int)item.EngineCallResult)).Message;
                                    theEngine.ShowErrorMessage("ConnectionProblems", errormsg);
                                }

                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                // Overwrites any status the agent may have written before
                                // throwing, so the caller sees STATUS_UNSUCCESSFUL for every
                                // exception.
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                if (ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    if (ComEx != null && ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                EngineCOMServer = null;
                            }
                            break;
                        }
                        case EngineMethod.AddLink:
                        {
                            try
                            {   
                                oofdagent.FILEDIRECT_LINK li = new oofdagent.FILEDIRECT_LINK();
                                // The casts must match what AddLink boxed: path, description,
                                // expiry as uint, maximum download count as int, and password. The
                                // agent fills the new link and writes the status into the request.
                                EngineCOMServer.AddLink((string)item.Parameter1, (string)item.Parameter2, (uint)item.Parameter3, 
                                                        (int)item.Parameter4, (string)item.Parameter5, out li, out item.EngineCallResult);
                                if (STATUS_SUCCESS == item.EngineCallResult)
                                    item.Result1 = li;
                                else if (!item.bSilent)
                                {
                                    string errormsg = "";
                                    // Example: a status of 12029 exceeds 12000 and is looked up in
                                    // Winhttp.dll, while a status of 5 goes to Win32Exception,
                                    // whose Message is the system text for that code. The cast to
                                    // int is needed because both lookups take a signed code.
                                    if (item.EngineCallResult > WINHTTP_ERROR_BASE)
                                    {
                                        errormsg = FormatMessageClass.GetMessage((int)item.EngineCallResult, "Winhttp.dll");
                                    }
                                    else
                                    {
                                        errormsg = (new System.ComponentModel.Win32Exception((int)item.EngineCallResult)).Message;
                                    }
                                    theEngine.ShowErrorMessage("ConnectionProblems", errormsg);
                                }

                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                if (ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    if (ComEx != null && ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                EngineCOMServer = null;
                            }
                            break;
                        }
                        case EngineMethod.ChangeLink:
                        {
                            try
                            {
                                oofdagent.FILEDIRECT_LINK li = new oofdagent.FILEDIRECT_LINK();

                                // Same shape as AddLink, except that Parameter1 is the link id as
                                // a boxed int rather than a path.
                                EngineCOMServer.ChangeLink((int)item.Parameter1, (string)item.Parameter2, (uint)item.Parameter3,
                                                            (int)item.Parameter4, (string)item.Parameter5, out li, out item.EngineCallResult);

                                if (STATUS_SUCCESS == item.EngineCallResult)
                                    item.Result1 = li;
                                else if (!item.bSilent)
                                {
                                    string errormsg = "";

                                    if (item.EngineCallResult > WINHTTP_ERROR_BASE)
                                    {
                                        errormsg = FormatMessageClass.GetMessage((int)item.EngineCallResult, "Winhttp.dll");
                                    }
                                    else
                                    {
                                        errormsg = (new System.ComponentModel.Win32Exception((int)item.EngineCallResult)).Message;
                                    }
                                    theEngine.ShowErrorMessage("ConnectionProblems", errormsg);
                                }

                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                if (ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    if (ComEx != null && ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                EngineCOMServer = null;  
                            }
                            break;
                        }
                        case EngineMethod.ChangeLinkWithoutPassword:
                        {
                            try
                            {
                                oofdagent.FILEDIRECT_LINK li = new oofdagent.FILEDIRECT_LINK();

                                // Like ChangeLink but with no password slot, so only Parameter1 to
                                // Parameter4 are read here.
                                EngineCOMServer.ChangeLinkWithoutPassword((int)item.Parameter1, (string)item.Parameter2,
                                    (uint)item.Parameter3, (int)item.Parameter4, out li, out item.EngineCallResult);

                                if (STATUS_SUCCESS == item.EngineCallResult)
                                    item.Result1 = li;
                                else if (!item.bSilent)
                                {
                                    string errormsg = "";
                                    if (item.EngineCallResult > WINHTTP_ERROR_BASE)
                                    {
                                        errormsg = FormatMessageClass.GetMessage((int)item.EngineCallResult, "Winhttp.dll");
                                    }
                                    else
                                    {
                                        errormsg = (new System.ComponentModel.Win32Exception((int)item.EngineCallResult)).Message;
                                    }
                                    theEngine.ShowErrorMessage("ConnectionProblems", errormsg);
                                }

                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                if (ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    if (ComEx != null && ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                EngineCOMServer = null;
                            }
                            break;
                        }
                        case EngineMethod.DeleteLink:
                        {
                            try
                            {
                                // Only a status comes back. There is no Result to fill, so the
                                // caller reads just EngineCallResult.
                                EngineCOMServer.DeleteLink((int)item.Parameter1, out item.EngineCallResult);

                                // Failure and silence are checked together because there is no
                                // success branch storing a result.
                                if (STATUS_SUCCESS != item.EngineCallResult && !item.bSilent)
                                {
                                    string errormsg = "";
                                    if (item.EngineCallResult > WINHTTP_ERROR_BASE)
                                    {
                                        errormsg = FormatMessageClass.GetMessage((int)item.EngineCallResult, "Winhttp.dll");
                                    }
                                    else
                                    {
                                        errormsg = (new System.ComponentModel.Win32Exception((int)item.EngineCallResult)).Message;
                                    }
                                    theEngine.ShowErrorMessage("ConnectionProblems", errormsg);
                                }

                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                if (ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    if (ComEx != null && ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                EngineCOMServer = null;
                            }
                            break;
                        }
                        case EngineMethod.IsLinked:
                        {
                            try
                            {
                                oofdagent.FILEDIRECT_LINK li = new oofdagent.FILEDIRECT_LINK();
                                EngineCOMServer.IsLinked((string)item.Parameter1, out li, out item.EngineCallResult);
                                // ERROR_NO_MORE_ITEMS is returned to the caller as the status,
                                // with the empty default link and no dialog, even when bSilent is
                                // false. Every other nonzero status is reported as in AddLink.
                                if (STATUS_SUCCESS == item.EngineCallResult)
                                    item.Result1 = li;
                                //we need this to refresh the buttons sometimes
                                else if (ERROR_NO_MORE_ITEMS != item.EngineCallResult && !item.bSilent)
                                {
                                    string errormsg = "";

                                    if (item.EngineCallResult > WINHTTP_ERROR_BASE)
                                    {
                                        errormsg = FormatMessageClass.GetMessage((int)item.EngineCallResult, "Winhttp.dll");
                                    }
                                    else
                                    {
                                        errormsg = (new System.ComponentModel.Win32Exception((int)item.EngineCallResult)).Message;
                                    }
                                    theEngine.ShowErrorMessage("ConnectionProblems", errormsg);
                                }

                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                if (ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    if (ComEx != null &&
                                                ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                EngineCOMServer = null;
                            }
                            break;
                        }
                        case EngineMethod.GetSettings:
                        {
                            // These locals are copied into Result1 to Result7 after the try
                            // whether or not the agent call threw. The caller therefore always
                            // finds boxed string, uint and int values of the right types to unbox.
                            string ppwszConnectionServer = string.Empty;
                            string ppwszApiServer = string.Empty;
                            uint pdwPort = 0;
                            string ppwszStunTurn = string.Empty;
                            int piGatewayInstancePriority = 0;
                            uint pdwMaxGatewayInstanceCount = 0;
                            uint pdwMaxTimeBetweenGatewayProcessingInSeconds = 0;
                            

                            try
                            {
                                // The seven out arguments follow the order of the public
                                // GetSettings parameters, and each lands in the Result slot of the
                                // same position.
                                EngineCOMServer.GetSettings(out ppwszConnectionServer, out ppwszApiServer, out pdwPort, out ppwszStunTurn, out piGatewayInstancePriority, out pdwMaxGatewayInstanceCount, out pdwMaxTimeBetweenGatewayProcessingInSeconds);
                                item.EngineCallResult = STATUS_SUCCESS;
                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                if (ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    if (ComEx != null && ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                EngineCOMServer = null;
                            }
                            item.Result1 = ppwszConnectionServer;
                            item.Result2 = ppwszApiServer;
                            item.Result3 = pdwPort;
                            item.Result4 = ppwszStunTurn;
                            item.Result5 = piGatewayInstancePriority;
                            item.Result6 = pdwMaxGatewayInstanceCount;
                            item.Result7 = pdwMaxTimeBetweenGatewayProcessingInSeconds;

                            break;
                        }
                        case EngineMethod.SetSettings:
                        {
                            try
                            {
                                // Parameter1 to Parameter7 follow the order of the public
                                // SetSettings arguments. As with GetSettings, success is assumed
                                // whenever the agent call does not throw.
                                EngineCOMServer.SetSettings((string)item.Parameter1, (string)item.Parameter2, (uint)item.Parameter3, (string)item.Parameter4,
                                    (int)item.Parameter5, (uint)item.Parameter6, (uint)item.Parameter7);
                                item.EngineCallResult = STATUS_SUCCESS;
                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                if (ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    if (ComEx != null && ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                EngineCOMServer = null;
                            }
                            break;
                        }
                        case EngineMethod.SetDefaultSettings:
                        {
                            try
                            {
                                // Same pattern with no arguments and no results: success means the
                                // call returned without throwing.
                                EngineCOMServer.SetDefaultSettings();
                                item.EngineCallResult = STATUS_SUCCESS;
                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ex.Message, FILE_INFO);
                                item.Exception = ex;
                                item.EngineCallResult = STATUS_UNSUCCESSFUL;

                                COMException ComEx = null;
                                if (ex is COMException)
                                    ComEx = (COMException)ex;

                                if (!item.bSilent)
                                {
                                    if (ComEx != null && ComEx.ErrorCode == (int)ERROR_RPC_SERVER_UNAVAILABLE)
                                    {
                                        theEngine.ShowErrorMessage("RPCProblems", ex.Message);
                                    }
                                    else
                                    {
                                        theEngine.ShowErrorMessage("ConnectionProblems", ex.Message);
                                    }
                                }
                                EngineCOMServer = null;
                            }
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catches failures outside the per-case try blocks, such as unboxing
                    // casts or an agent that cannot be created. The request is then reported as
                    // unsuccessful.
                    Utils.WriteLog(ex.Message, FILE_INFO);
                    item.Exception = ex;
                    item.EngineCallResult = STATUS_UNSUCCESSFUL;
                    // This dialog uses StrAgentErrorMessage, the same key as a failed startup
                    // creation, rather than the connection keys the cases use.
                    if(!item.bSilent)
                        theEngine.ShowErrorMessage("StrAgentErrorMessage", ex.Message);
                }
                finally
                {
                    // Set runs even when the switch throws, for example on a bad Parameter cast or
                    // an agent that cannot be created. Without it the caller blocked in WaitAll would
                    // never wake.
                    item.EngineThreadSignal.Set();
                }
            }
        }

        private static readonly ConcurrentQueue<EngineCallParameter> _highPrioCalls = new ConcurrentQueue<EngineCallParameter>();
        private static readonly ConcurrentQueue<EngineCallParameter> _midPrioCalls = new ConcurrentQueue<EngineCallParameter>();
        private static readonly ConcurrentQueue<EngineCallParameter> _lowPrioCalls = new ConcurrentQueue<EngineCallParameter>();

        /// <summary>
        /// Static field initializers run in textual order, so the three queues above must stay
        /// declared before this array. Moved below it, each BlockingCollection would receive null
        /// and type initialization would fail. The array order is the order handed to TakeFromAny,
        /// with the high-priority collection at index 0, which is where every public method here
        /// adds its request.
        /// </summary>
        private static readonly BlockingCollection<EngineCallParameter>[] _enginecallQueue = {
                                    new BlockingCollection<EngineCallParameter>(_highPrioCalls),
                                    new BlockingCollection<EngineCallParameter>(_midPrioCalls),
                                    new BlockingCollection<EngineCallParameter>(_lowPrioCalls) };

        /// <summary>
        /// Read as the worker's loop condition. In this class it is only ever set to true, so the
        /// loop runs for the lifetime of the process.
        /// </summary>
        private static bool _engineRunning;
        /// <summary>
        /// Referenced only in the constructor; nothing here joins or stops the thread.
        /// </summary>
        private static Thread _engineThread;

        /// <summary>
        /// Touched only inside EngineCall, so the agent is created and used on the worker's STA
        /// thread alone. Null means there is no live agent. The worker resets it to null after any
        /// failed case, so the next request creates a new one.
        /// </summary>
        private static oofdagent.VELTAREXAgent EngineCOMServer = null;


        /// <summary>
        /// Queues a GetLinkCount request and blocks until the worker has run it. Result1 is preset
        /// to a boxed 0 so the unboxing below works even when the worker fails before the case
        /// runs. There is no status output, so a failure and an empty link list both give pdwCount
        /// 0.
        /// </summary>
        public void GetLinkCount(out uint pdwCount, bool bSilent = false)
        {
            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.GetLinkCount;
                item.Result1 = (uint) 0; //default value
                item.bSilent = bSilent; 
                // Add does not block here, because a BlockingCollection built over a queue without
                // a bound accepts any number of items.
                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                // WaitAll over a single handle is permitted on an STA caller such as a WPF UI
                // thread; a second handle there would make it throw NotSupportedException. The
                // wait has no timeout, so the calling thread is held until the worker signals,
                // including while an error dialog is open.
                WaitHandle.WaitAll(handles);

                pdwCount = (uint)item.Result1;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
                // Reached when queuing, waiting or unboxing throws on the calling thread.
                pdwCount = 0;
            }
        }
    
        /// <summary>
        /// Queues an index lookup and blocks until it is done. pdwStatus is the agent's status, or
        /// STATUS_UNSUCCESSFUL after an exception on either thread. pLink is copied out only on
        /// success; otherwise it stays the empty link created first.
        /// </summary>
        public void GetLink(uint dwIndex, out oofdagent.FILEDIRECT_LINK pLink, out uint pdwStatus, bool bSilent = false)
        {
            pLink = new oofdagent.FILEDIRECT_LINK();
            // Both outs are assigned before the try because C# requires them to be set on every
            // path, including the catch.
            pdwStatus = 0;

            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.GetLink;
                // Stored as a boxed uint because the worker unboxes Parameter1 with (uint) for
                // this method.
                item.Parameter1 = dwIndex;
                item.Result1 =new oofdagent.FILEDIRECT_LINK(); //default value
                item.bSilent = bSilent;

                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                WaitHandle.WaitAll(handles);

                pdwStatus = item.EngineCallResult;
                if (STATUS_SUCCESS == item.EngineCallResult)
                    pLink = (oofdagent.FILEDIRECT_LINK)item.Result1;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
                pdwStatus = STATUS_UNSUCCESSFUL;
            }
        }


        /// <summary>
        /// Queues the five inputs in Parameter1 to Parameter5 and blocks until the worker finishes.
        /// pLink is the link the agent returns on success and the empty link otherwise. pdwStatus
        /// carries the agent's status, or STATUS_UNSUCCESSFUL after an exception.
        /// </summary>
        public void AddLink(string pwszFileWithPath, string pwszDescription, uint ulExpirationDate, 
                            int iMaximumDownloadCount, string pwszLinkPassword, out oofdagent.FILEDIRECT_LINK pLink, 
                            out uint pdwStatus, bool bSilent = false)
        {
            pLink = new oofdagent.FILEDIRECT_LINK();
            pdwStatus = 0;

            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.AddLink;
                item.Parameter1 = pwszFileWithPath;
                item.Parameter2 = pwszDescription;
                item.Parameter3 = ulExpirationDate;
                item.Parameter4 = iMaximumDownloadCount;
                item.Parameter5 = pwszLinkPassword;
                item.Result1 = new oofdagent.FILEDIRECT_LINK(); //default value
                item.bSilent = bSilent;

                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                WaitHandle.WaitAll(handles);

                pdwStatus = item.EngineCallResult;
                if (STATUS_SUCCESS == item.EngineCallResult)
                    pLink = (oofdagent.FILEDIRECT_LINK)item.Result1;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
                pdwStatus = STATUS_UNSUCCESSFUL;
            }
        }


        /// <summary>
        /// Same flow as AddLink but keyed by iFileLinkId, which is boxed as an int to match the
        /// worker's cast. Result1 is preset to the empty link already stored in pLink.
        /// </summary>
        public void ChangeLink(int iFileLinkId, string pwszDescription, uint ulExpirationDate,
                            int iMaximumDownloadCount, string pwszLinkPassword, out oofdagent.FILEDIRECT_LINK pLink,
                            out uint pdwStatus, bool bSilent = false)
        {
            pLink = new oofdagent.FILEDIRECT_LINK();
            pdwStatus = 0;

            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.ChangeLink;
                item.Parameter1 = iFileLinkId;
                item.Parameter2 = pwszDescription;
                item.Parameter3 = ulExpirationDate;
                item.Parameter4 = iMaximumDownloadCount;
                item.Parameter5 = pwszLinkPassword;
                item.Result1 = pLink; //default value
                item.bSilent = bSilent;

                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                WaitHandle.WaitAll(handles);

                pdwStatus = item.EngineCallResult;
                if (STATUS_SUCCESS == item.EngineCallResult)
                    pLink = (oofdagent.FILEDIRECT_LINK) item.Result1;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
                pdwStatus = STATUS_UNSUCCESSFUL;
            }
        }

        /// <summary>
        /// Variant of ChangeLink with no password slot; the worker reads Parameter1 to Parameter4
        /// only.
        /// </summary>
        public void ChangeLinkWithoutPassword(int iFileLinkId, string pwszDescription, uint ulExpirationDate,
                         int iMaximumDownloadCount, out oofdagent.FILEDIRECT_LINK pLink,
                         out uint pdwStatus, bool bSilent = false)
        {
            pLink = new oofdagent.FILEDIRECT_LINK();
            pdwStatus = 0;

            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.ChangeLinkWithoutPassword;
                item.Parameter1 = iFileLinkId;
                item.Parameter2 = pwszDescription;
                item.Parameter3 = ulExpirationDate;
                item.Parameter4 = iMaximumDownloadCount;
                item.Result1 = pLink; //default value
                item.bSilent = bSilent;

                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                WaitHandle.WaitAll(handles);

                pdwStatus = item.EngineCallResult;
                if (STATUS_SUCCESS == item.EngineCallResult)
                    pLink = (oofdagent.FILEDIRECT_LINK)item.Result1;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
                pdwStatus = STATUS_UNSUCCESSFUL;
            }
        }

        /// <summary>
        /// Only a status comes back: STATUS_SUCCESS, the agent's nonzero status, or
        /// STATUS_UNSUCCESSFUL after an exception on either thread.
        /// </summary>
        public void DeleteLink(int iFileLinkId, out uint pdwStatus, bool bSilent = false)
        {
            pdwStatus = 0;

            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.DeleteLink;
                item.Parameter1 = iFileLinkId;
                item.bSilent = bSilent;

                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                WaitHandle.WaitAll(handles);

                pdwStatus = item.EngineCallResult;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
                pdwStatus = STATUS_UNSUCCESSFUL;
            }
        }

        /// <summary>
        /// pdwStatus may be ERROR_NO_MORE_ITEMS, which the worker does not report in a dialog. Like
        /// any other non-success status, it leaves pLink as the empty link.
        /// </summary>
        public void IsLinked(string pwszFileWithPath, out oofdagent.FILEDIRECT_LINK pLink, out uint pdwStatus, bool bSilent = false)
        {
            pLink = new oofdagent.FILEDIRECT_LINK();
            pdwStatus = 0;

            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.IsLinked;
                item.Parameter1 = pwszFileWithPath;
                item.Result1 = pLink; //default value
                item.bSilent = bSilent;
                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                WaitHandle.WaitAll(handles);

                pdwStatus = item.EngineCallResult;
                if (STATUS_SUCCESS == item.EngineCallResult)
                    pLink = (oofdagent.FILEDIRECT_LINK)item.Result1;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
                pdwStatus = STATUS_UNSUCCESSFUL;
            }
        }


        /// <summary>
        /// Every out parameter is preset before the request is queued, and no status is returned. A
        /// caller can see a failure only as default values, a log entry or a dialog.
        /// </summary>
        public void GetSettings(out string ppwszConnectionServer, out string ppwszApiServer, out uint pdwPort, out string ppwszStunTurn, out int piGatewayInstancePriority, out uint pdwMaxGatewayInstanceCount, out uint pdwMaxTimeBetweenGatewayProcessingInSeconds, bool bSilent = false)
        {
            ppwszConnectionServer = string.Empty;
            ppwszApiServer = string.Empty;
            pdwPort = 0;
            ppwszStunTurn = string.Empty;
            piGatewayInstancePriority = 0;
            pdwMaxGatewayInstanceCount = 0;
            pdwMaxTimeBetweenGatewayProcessingInSeconds = 0;

            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.GetSettings;
                item.bSilent = bSilent;
                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                WaitHandle.WaitAll(handles);

                // If the worker failed before reaching its case, Result1 to Result7 are still
                // null. The two string casts then yield null, and unboxing Result3 throws. The
                // catch leaves the later outs at the defaults set above, while the first two stay
                // null.
                ppwszConnectionServer = (string)item.Result1;
                ppwszApiServer = (string)item.Result2; 
                pdwPort = (uint)item.Result3;
                ppwszStunTurn = (string)item.Result4;
                piGatewayInstancePriority = (int)item.Result5;
                pdwMaxGatewayInstanceCount = (uint)item.Result6;
                pdwMaxTimeBetweenGatewayProcessingInSeconds = (uint)item.Result7;


            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
            }
        }

        /// <summary>
        /// Boxes each argument into the slot the worker casts it from: Parameter3, Parameter6 and
        /// Parameter7 as uint, and Parameter5 as int. It returns nothing, so the outcome shows only
        /// in the log or a dialog.
        /// </summary>
        public void SetSettings(string pwszConnectionServer, string pwszApiServer, uint dwPort, string pwszStunTurn, int iGatewayInstancePriority, uint dwMaxGatewayInstanceCount, uint dwMaxTimeBetweenGatewayProcessingInSeconds, bool bSilent = false)
        {
            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.SetSettings;
                item.Parameter1 = pwszConnectionServer;
                item.Parameter2 = pwszApiServer;
                item.Parameter3 = dwPort;
                item.Parameter4 = pwszStunTurn;
                item.Parameter5 = iGatewayInstancePriority;
                item.Parameter6 = dwMaxGatewayInstanceCount;
                item.Parameter7 = dwMaxTimeBetweenGatewayProcessingInSeconds;
                item.bSilent = bSilent;

                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                WaitHandle.WaitAll(handles);

            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
            }
        }

        /// <summary>
        /// Carries no parameters or results. It blocks only until the worker has run the agent's
        /// SetDefaultSettings or failed.
        /// </summary>
        public void SetDefaultSettings(bool bSilent = false)
        {
            try
            {
                EngineCallParameter item = new EngineCallParameter();
                item.Method = EngineMethod.SetDefaultSettings;
                item.bSilent = bSilent;

                _enginecallQueue[0].Add(item);

                AutoResetEvent[] handles = new AutoResetEvent[] { item.EngineThreadSignal };
                WaitHandle.WaitAll(handles);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e.Message, FILE_INFO);
            }
        }
    }
}
