using System;
using System.Linq;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Atlassian.GutenbergTextView.Automation
{
	/// <summary>
	/// The lines are drawn as visuals, so the peer hands their text to automation clients as a read-only value.
	/// </summary>
	public class TextViewAutomationPeer : FrameworkElementAutomationPeer, IValueProvider
	{
		public TextViewAutomationPeer(TextView owner) : base(owner)
		{
		}

		private TextView TextView => (TextView)Owner;

		protected override string GetClassNameCore() => nameof(TextView);

		protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Document;

		public override object GetPattern(PatternInterface patternInterface)
		{
			return patternInterface == PatternInterface.Value ? this : base.GetPattern(patternInterface);
		}

		public bool IsReadOnly => true;

		public string Value => string.Join(Environment.NewLine, TextView.FormattedLines.Select(l => l.Content));

		public void SetValue(string value)
		{
			throw new InvalidOperationException();
		}
	}
}
