/*
 * Wraps a delegate as an ICommand that can always execute and passes the command parameter
 * straight to the delegate. CanExecuteChanged is never raised, so bound controls stay enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alvavex.UI.CommonStyle
{
    public class ExtensionCmd : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
        private Action<object> Cmd;
        public ExtensionCmd(Action<object> Cmd)
        {
            this.Cmd = Cmd;
        }
        public bool CanExecute(object Parameter) => true;

        public void Execute(object Parameter)
        {
            Cmd(Parameter);
        }
    }
}
