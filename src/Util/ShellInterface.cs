/*
 * Implements a small text command shell in which named ShellCommands, each wrapping an
 * EventHandler, sit in a typed collection. Perform splits an input line and runs every command
 * whose name matches its first word. ShowMenu prints the list followed by a prompt to the writer
 * it is given. In and Out are stored but not read by these methods.
 */
using System;
using System.Collections;
using System.IO;

namespace Util
{
    public class ShellCommandEventArgs : EventArgs
    {
        public string[] Arguments;

        /// <summary>
        /// When built by Perform, the array still holds the command word at index 0.
        /// </summary>
        public ShellCommandEventArgs(params string[] args)
        {
            Arguments = args;
        }
    }

    public class ShellCommand
    {
        public string         Command;
        public string         Description;
        private EventHandler  handler;

        public ShellCommand( string command, string description, EventHandler handler )
        {
            Command      = command;
            Description  = description;
            this.handler = handler;
        }

        /// <summary>
        /// Invokes the handler directly with this command as sender; a null handler throws here.
        /// </summary>
        public virtual void Run( params string[] args )
        {
            handler( this, new ShellCommandEventArgs( args ) );
        }
    }

    public class ShellCommandCollection : CollectionBase
    {
        public ShellCommand this[int index]
        {
            get { return (ShellCommand)List[index]; }
            set { List[index] = value; }
        }

        public void Add(ShellCommand value)
        {
            List.Add(value);
        }
    }

    public class ShellInterface
    {
        public TextReader    In;
        public TextWriter    Out;
        public bool          IgnoreCase = true;
        public bool          MenuWrap   = false;

        public ShellCommandCollection Commands = new ShellCommandCollection();

        public ShellInterface( TextReader input, TextWriter output, params ShellCommand[] commands )
        {
            In  = input;
            Out = output;

            foreach( ShellCommand command in commands)
            {
                Commands.Add( command );
            }
        }

        private bool Matches( string a, string b )
        {
            if( IgnoreCase )
            {
                return a.ToLower().Equals( b.ToLower() );
            }
            else
            {
                return a.Equals( b );
            }
        }
        public void Perform(string command) 
        {
            // Splits on single spaces only, so "run  x" yields an empty middle token, and ""
            // yields one empty token that matches only a command named "".
            string[] list = command.Split( ' ' );
            command       = list[0];

            // Does not stop at the first match: every command with a matching name runs, in
            // collection order.
            foreach( ShellCommand shellCommand in Commands )
            {
                if( Matches( shellCommand.Command, command ) )
                {
                    shellCommand.Run( list );
                }
            }
        }

        public void ShowMenu( TextWriter writer )
        {
            string[] commands = new string[ Commands.Count ];
            string prefix     = ": ";
            
            for( int i = 0; i < Commands.Count; i++ )
            {
                ShellCommand command = Commands[i];
                commands[ i ] = String.Format( "{0}{1}{2}", command.Command, prefix, command.Description );
            }

            writer.WriteLine();
            if( MenuWrap )
            {
                writer.WriteLine( String.Join( "\n", commands ) );
            }
            else
            {
                writer.Write( String.Join( ", ", commands ) );
            }

            // Written without a newline so typed input follows the prompt on the same line.
            writer.Write( " > " );
        }
    }
}
