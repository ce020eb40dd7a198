/*
 * Names three assembly states: assembled, disassembled and a transition in progress.
 */
using UnityEngine;

public enum DisassembleState
{
	Assembled,
	Disassembled,
	InProgress,
}
