/*
 * Two exception types for ship state errors. BadStateChange reports a change between two ShipState
 * values that is not allowed. UnexpectedState reports a call made in the wrong state. Each builds
 * its message by joining the states' string forms into a sentence, and also keeps the usual
 * message and inner-exception constructors.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Xml.XPath;

[Serializable]
public class BadStateChange : System.ApplicationException
{
	public BadStateChange() { }
	public BadStateChange(ShipState state_from, ShipState state_to) : base("Cannot change from " + state_from + " to " + state_to) { }
	public BadStateChange(string message) : base(message) { }
	public BadStateChange(string message, System.Exception inner) : base(message, inner) { }
}

[Serializable]
public class UnexpectedState : System.ApplicationException
{
	public UnexpectedState() { }
	public UnexpectedState(ShipState state_expected, ShipState state_unexpected) : base("Was expecting to be called when in state " + state_expected + ", but called while in state " + state_unexpected) { }
	public UnexpectedState(ShipState state_unexpected) : base("Was not expecting to be called while in state " + state_unexpected) { }

	public UnexpectedState(string message) : base(message) { }
	public UnexpectedState(string message, System.Exception inner) : base(message, inner) { }
}
