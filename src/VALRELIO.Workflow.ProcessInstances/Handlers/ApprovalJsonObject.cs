using System.Collections.Generic;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
	/// <summary>
	/// ApprovalJsonObject。
	/// </summary>
	internal class ApprovalJsonObject
	{
		/// <summary>
		/// 构造ApprovalJsonObject实体。
		/// <para>缺省构造方法。</para>
		/// </summary>
		public ApprovalJsonObject()
		{
		}

		private bool _mustRemark;
		private string _remark;
		private string _selected;
		/// <summary>
		/// Starts empty, so items can be added without a null check; the setter can still replace
		/// it with null.
		/// </summary>
		private List<string> _items = new List<string>();

		/// <summary>
		/// 是否必须填写备注。
		/// </summary>
		public bool MustRemark
		{
			get { return _mustRemark; }
			set { _mustRemark = value; }
		}
		/// <summary>
		/// 备注。
		/// </summary>
		public string Remark
		{
			get { return _remark; }
			set { _remark = value; }
		}
		/// <summary>
		/// 可选项集合。
		/// </summary>
		public List<string> Items
		{
			get { return _items; }
			set { _items = value; }
		}
		/// <summary>
		/// 选中项。
		/// </summary>
		public string Selected
		{
			get { return _selected; }
			set { _selected = value; }
		}
	}
}
