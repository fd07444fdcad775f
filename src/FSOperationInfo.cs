/*
 * Holds what one file-system operation needs: its kind, fixed at construction, the shell items it
 * acts on, and its source and destination locations. Dispose calls cleanup on the items, then
 * drops them, so repeated calls do nothing.
 */
using System;
using System.Linq;
using NativeOp;

namespace WPFExplorer
{
    class FSOperationInfo : IDisposable
    {
        public EnumShellItems opItems = null;
        public string sourceLocation = null; // from where need it
        public string destination = null;// where to go
        FSOperationType _operation = FSOperationType.None;
        public FSOperationInfo(FSOperationType operation)
        {
            _operation = operation;
        }

        public FSOperationType Operation
        {
            get
            {
                return _operation;
            }
        }

        public void Dispose()
        {


            if (opItems != null)
            {
                opItems.cleanup();
                opItems = null;
            }

            
        }
    }
}
