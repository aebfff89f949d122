/*
 * Holds an order's activation details: a CD id, a MinValue to MaxValue range that both start at 1,
 * a title, an ISBN and an expiration month count kept as a string. None of its setters raise a
 * change notification.
 */
using System;
using System.Data.SQLite;
using Allador.Util;
using DalviLin.WCF.PortalService;
using GlobalCommon;


namespace DalviLin.Data
{
	public class OrderActivationCode : NotifyClass
	{
		public OrderActivationCode() { }

		/// <summary>
		/// Sets only the order number; every other field keeps its default.
		/// </summary>
		public OrderActivationCode(string orderNumber)
		{
			m_OrderNumber = orderNumber;
		}

		uint m_CDId = 0;
		public uint CDId
		{
			get
			{
				return m_CDId;
			}
			set
			{
				m_CDId = value;
			}
		}

		uint m_MinValue = 1;
		public uint MinValue
		{
			get
			{
				return m_MinValue;
			}
			set
			{
				m_MinValue = value;
			}
		}

		uint m_MaxValue = 1;
		public uint MaxValue
		{
			get
			{
				return m_MaxValue;
			}
			set
			{
				m_MaxValue = value;
			}
		}

		string m_OrderNumber = String.Empty;
		public string OrderNumber
		{
			get
			{
				return m_OrderNumber;
			}
			set
			{
				m_OrderNumber = value;
			}
		}

		string m_Title = String.Empty;
		public string Title
		{
			get
			{
				return m_Title;
			}
			set
			{
				m_Title = value;
			}
		}

		string m_ISBN = String.Empty;
		public string ISBN
		{
			get
			{
				return m_ISBN;
			}
			set
			{
				m_ISBN = value;
			}
		}

		string m_ExpirationMonths = String.Empty;
		public string ExpirationMonths
		{
			get
			{
				return m_ExpirationMonths;
			}
			set
			{
				m_ExpirationMonths = value;
			}
		}

	}
}
