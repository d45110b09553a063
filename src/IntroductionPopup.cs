/// <summary>
/// A menu view whose continue button hides it; showing and updating do nothing.
/// </summary>
public class IntroductionPopup : MenuView
{
	public UIButton continueButton;

	protected override void OnInitialize()
	{
		continueButton.onClick += delegate
		{
			Hide();
		};
	}

	protected override void OnShow()
	{
	}

	protected override void OnUpdate()
	{
	}
}
