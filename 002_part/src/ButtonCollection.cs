using System.Collections.Generic;

/// <summary>
/// One HUD button and the ids of the buttons that the up, down, left and right inputs move to from
/// it (null: no move that way).
/// </summary>
public class ButtonInfo
{
	public string id;
	public string up;
	public string down;
	public string left;
	public string right;
}

/// <summary>
/// The HUD's map of buttons for keyboard, pad and phone navigation. A link may name a placeholder
/// id that SetSpecialCaseTranslation points at a real button, so the same links lead to different
/// buttons on different screens.
/// </summary>
public class ButtonCollection
{
	Dictionary<string, ButtonInfo> mButtons = new Dictionary<string, ButtonInfo>();
	Dictionary<string, string> mSpecialCaseTranslations = new Dictionary<string, string>();

	/// <summary>
	/// Adding an id again replaces its links.
	/// </summary>
	public void AddButton(string id, string up, string down, string left, string right)
	{
		ButtonInfo info = new ButtonInfo();
		info.id = id;
		info.up = up;
		info.down = down;
		info.left = left;
		info.right = right;
		mButtons[id] = info;
	}

	public ButtonInfo FindButton(string id)
	{
		ButtonInfo info;
		mButtons.TryGetValue(id, out info);
		return info;
	}

	public void SetSpecialCaseTranslation(string placeholderId, string realId)
	{
		mSpecialCaseTranslations[placeholderId] = realId;
	}

	/// <summary>
	/// The button the input moves to from button, or null when there is no link that way or the
	/// link leads to no known button.
	/// </summary>
	public ButtonInfo GetTransitionButton(ButtonInfo button, HUDInputDirection direction)
	{
		string targetId = null;
		switch (direction)
		{
			case HUDInputDirection.up:
				targetId = button.up;
				break;
			case HUDInputDirection.down:
				targetId = button.down;
				break;
			case HUDInputDirection.left:
				targetId = button.left;
				break;
			case HUDInputDirection.right:
				targetId = button.right;
				break;
		}

		if (targetId == null)
		{
			return null;
		}

		string realId;
		if (mSpecialCaseTranslations.TryGetValue(targetId, out realId))
		{
			targetId = realId;
		}

		return FindButton(targetId);
	}
}
