/*
 * Lets the Escape key act as a click on this button, but only while the given animator's base
 * layer is in the named state.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackButton : MonoBehaviour
{
	public string stateName;

	public Animator controller;

	private Button targetButton;

	private void Start()
	{
		this.targetButton = base.GetComponent<Button>();
	}

	private void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape) && this.controller.GetCurrentAnimatorStateInfo(0).IsName(this.stateName) && this.targetButton)
		{
			this.targetButton.onClick.Invoke();
		}
	}
}
