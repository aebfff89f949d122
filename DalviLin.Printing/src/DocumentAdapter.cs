/*
 * Abstract output target for DocBuilder, exposing page and printer settings and four print events.
 * Subscribers register through custom event accessors. The public Document_ methods forward an
 * underlying document's events to the registered handlers, passing the adapter itself as sender.
 * Page settings reach handlers as a PageSettingsAdapter instead of the framework's PageSettings.
 */
namespace DalviLin.Printing
{
	using System;
	using System.Drawing.Printing;

	/// <summary>
	/// Summary description for DocumentAdapter.
	/// </summary>
	public abstract class DocumentAdapter
	{

		/// <summary>
		/// Backing delegates for the four events; null while nobody is subscribed.
		/// </summary>
		internal System.Drawing.Printing.PrintEventHandler _beginPrint;
		internal RedirectedQueryPageSettingsEventHandler _queryPageSettings;
		internal RedirectedPrintPageEventHandler _printPage;
		internal System.Drawing.Printing.PrintEventHandler _endPrint;

		// methods
		public abstract DalviLin.Printing.PageSettingsAdapter DefaultPageSettings{ get; }
		public abstract System.Drawing.Printing.PrinterSettings PrinterSettings{ get; }
		public abstract void Print();

		// events
		public event System.Drawing.Printing.PrintEventHandler BeginPrint
		{
			// Adds without a lock. The combined delegate is stored only if the field still holds
			// the value it was built from; otherwise the loop retries with the newer value another
			// thread wrote.
			add
			{
				// Do NOT change this to a stright addition, prevents multi-threading
				System.Drawing.Printing.PrintEventHandler handler1;
				System.Drawing.Printing.PrintEventHandler handler2 = this._beginPrint;
				do
				{
					handler1 = handler2;
					System.Drawing.Printing.PrintEventHandler handler3 = (System.Drawing.Printing.PrintEventHandler) System.Delegate.Combine(handler1, value);
					handler2 = System.Threading.Interlocked.CompareExchange(ref this._beginPrint, handler3, handler1);
				}
				while (handler2 != handler1);
			}
			// Same retry loop as add, removing the handler instead.
			remove
			{
				// Do NOT change this to a simple remove, prevents multi-threading
				System.Drawing.Printing.PrintEventHandler handler1;
				System.Drawing.Printing.PrintEventHandler handler2 = this._beginPrint;
				do
				{
					handler1 = handler2;
					System.Drawing.Printing.PrintEventHandler handler3 = (System.Drawing.Printing.PrintEventHandler) System.Delegate.Remove(handler1, value);
					handler2 = System.Threading.Interlocked.CompareExchange(ref this._beginPrint, handler3, handler1);
				}
				while (handler2 != handler1);
			}
		}

		/// <summary>
		/// Same compare-and-swap pattern as BeginPrint.
		/// </summary>
		public event DalviLin.Printing.RedirectedQueryPageSettingsEventHandler QueryPageSettings
		{
			add
			{
				// Do NOT change this to a stright addition, prevents multi-threading
				RedirectedQueryPageSettingsEventHandler handler1;
				RedirectedQueryPageSettingsEventHandler handler2 = this._queryPageSettings;
				do
				{
					handler1 = handler2;
					RedirectedQueryPageSettingsEventHandler handler3 = (RedirectedQueryPageSettingsEventHandler) System.Delegate.Combine(handler1, value);
					handler2 = System.Threading.Interlocked.CompareExchange(ref this._queryPageSettings, handler3, handler1);
				}
				while (handler2 != handler1);
			}
			remove
			{
				// Do NOT change this to a simple remove, prevents multi-threading
				RedirectedQueryPageSettingsEventHandler handler1;
				RedirectedQueryPageSettingsEventHandler handler2 = this._queryPageSettings;
				do
				{
					handler1 = handler2;
					RedirectedQueryPageSettingsEventHandler handler3 = (RedirectedQueryPageSettingsEventHandler) System.Delegate.Remove(handler1, value);
					handler2 = System.Threading.Interlocked.CompareExchange(ref this._queryPageSettings, handler3, handler1);
				}
				while (handler2 != handler1);
			}
		}

		public event RedirectedPrintPageEventHandler PrintPage
		{
			add
			{
				// Do NOT change this to a stright addition, prevents multi-threading
				RedirectedPrintPageEventHandler handler1;
				RedirectedPrintPageEventHandler handler2 = this._printPage;
				do
				{
					handler1 = handler2;
					RedirectedPrintPageEventHandler handler3 = (RedirectedPrintPageEventHandler) System.Delegate.Combine(handler1, value);
					handler2 = System.Threading.Interlocked.CompareExchange(ref this._printPage, handler3, handler1);
				}
				while (handler2 != handler1);
			}
			remove
			{
				// Do NOT change this to a simple remove, prevents multi-threading
				RedirectedPrintPageEventHandler handler1;
				RedirectedPrintPageEventHandler handler2 = this._printPage;
				do
				{
					handler1 = handler2;
					RedirectedPrintPageEventHandler handler3 = (RedirectedPrintPageEventHandler) System.Delegate.Remove(handler1, value);
					handler2 = System.Threading.Interlocked.CompareExchange(ref this._printPage, handler3, handler1);
				}
				while (handler2 != handler1);
			}
		}

		public event System.Drawing.Printing.PrintEventHandler EndPrint
		{
			add
			{
				// Do NOT change this to a stright addition, prevents multi-threading
				System.Drawing.Printing.PrintEventHandler handler1;
				System.Drawing.Printing.PrintEventHandler handler2 = this._endPrint;
				do
				{
					handler1 = handler2;
					System.Drawing.Printing.PrintEventHandler handler3 = (System.Drawing.Printing.PrintEventHandler) System.Delegate.Combine(handler1, value);
					handler2 = System.Threading.Interlocked.CompareExchange(ref this._endPrint, handler3, handler1);
				}
				while (handler2 != handler1);
			}
			remove
			{
				// Do NOT change this to a simple remove, prevents multi-threading
				System.Drawing.Printing.PrintEventHandler handler1;
				System.Drawing.Printing.PrintEventHandler handler2 = this._endPrint;
				do
				{
					handler1 = handler2;
					System.Drawing.Printing.PrintEventHandler handler3 = (System.Drawing.Printing.PrintEventHandler) System.Delegate.Remove(handler1, value);
					handler2 = System.Threading.Interlocked.CompareExchange(ref this._endPrint, handler3, handler1);
				}
				while (handler2 != handler1);
			}
		}

		public void Document_BeginPrint(Object sender, System.Drawing.Printing.PrintEventArgs e) 
		{
			// Raised only when at least one handler is registered, with the adapter as sender.
			if (this._beginPrint != null)
				this._beginPrint(this, e);
		}

		public void Document_QueryPageSettings(Object sender, System.Drawing.Printing.QueryPageSettingsEventArgs e) 
		{
			if (this._queryPageSettings != null)
            {
                // The framework's page settings are wrapped so handlers receive the adapter type.
                PageSettingsAdapter settingsAdapt = new PageSettingsAdapter(e.PageSettings);
                RedirectedQueryPageSettingsEventArgs e1 = new RedirectedQueryPageSettingsEventArgs(settingsAdapt);
				this._queryPageSettings(this, e1);
            }
		}

		public void RedirectedDocument_QueryPageSettings(Object sender, RedirectedQueryPageSettingsEventArgs e) 
		{
			if (this._queryPageSettings != null)
            {
				// Settings that are already redirected are passed on in a fresh args object.
				RedirectedQueryPageSettingsEventArgs e1 = new RedirectedQueryPageSettingsEventArgs(e.PageSettings);
				this._queryPageSettings(this, e1);
            }
		}

		/// <summary>
		/// Passes the same args object through, so a handler's HasMorePages reaches the caller.
		/// </summary>
		public void Document_PrintPage(Object sender, RedirectedPrintPageEventArgs e) 
		{
			if (this._printPage != null)
				this._printPage(this, e);
		}

		public void Document_EndPrint(Object sender, System.Drawing.Printing.PrintEventArgs e) 
		{
			if (this._endPrint != null)
				this._endPrint(this, e);
		}


	}
}
