/*
 * Base for operations that run as a sequence of pages. A derived operation sets the first, last
 * and active page ids. The host reacts to PageChange by showing the requested page and to
 * ModeChange by switching operations. Enter clears the success flag and shows the first page,
 * while DoNext and DoBack are empty hooks for derived classes to fill.
 */
namespace SystemAgent
{
	class OperationBase
	{
		public delegate void PageChangeEventHandler(EPageId PageId, EOperation OpMode, object[] data);
		public delegate void ModeChangeEventHandler(EOperation OpMode);
		private PageChangeEventHandler m_PageEvent;
		private ModeChangeEventHandler m_ModeEvent;
		protected bool m_bProcessSuccess;
		public event PageChangeEventHandler PageChange { add { m_PageEvent += value; } remove { m_PageEvent -= value; } }
		public event ModeChangeEventHandler ModeChange { add { m_ModeEvent += value; } remove { m_ModeEvent -= value; } }

		public EOperation OpMode
		{
			get { return m_Operation; }
		}

		protected EOperation m_Operation;
		protected EOperation m_NextOperation;
		protected EPageId m_ActivePageId;
		protected EPageId m_FirstPageId;
		protected EPageId m_LastPageId;

		public virtual void Enter()
		{
			m_bProcessSuccess = false;
			firePageChange(m_FirstPageId, null);
		}

		public virtual void DoNext()
		{
		}

		public virtual void DoBack()
		{
		}

		protected bool isFirstPage()
		{
			if (m_ActivePageId == m_FirstPageId)
				return true;

			return false;
		}

		protected bool isLastPage()
		{
			if (m_ActivePageId == m_LastPageId)
				return true;

			return false;
		}

		/// <summary>
		/// m_ActivePageId is updated only when a PageChange handler is attached. Handlers must
		/// therefore be subscribed before Enter, or isFirstPage and isLastPage compare against a
		/// stale id.
		/// </summary>
		protected void firePageChange(EPageId PageId, object[] data)
		{
			if (m_PageEvent != null)
			{
				m_ActivePageId = PageId;
				m_PageEvent(PageId, m_Operation, data);
			}
		}

		protected void fireModeChange(EOperation NextOpMode)
		{
			if (m_ModeEvent != null)
				m_ModeEvent(NextOpMode);
		}
	}
}
