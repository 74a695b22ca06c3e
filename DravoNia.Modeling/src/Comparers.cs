/*
 * Enumerations naming the property by which models, sessions, actions, operators and agents are
 * compared; no comparison logic lives here.
 */
using System;
using System.Xml.Serialization;

namespace DravoNia.Modeling
{
    #region Enumerations

    public enum ModelComparison
    {
        Name,
        Type,
        Source,
        Time,
        Id,
        TransientID,
        Tag,
        Color,
        Comment,
        ImageSize,
        /// <summary>
        /// ObjectType and ModelType share Type's value and Text shares Name's, so a switch over
        /// ModelComparison can't tell an alias from its target.
        /// </summary>
        ObjectType = Type,
        ModelType = Type,
        Text = Name,
    }

    public enum SessionComparison
    {
        Begin,
        End,
        Agent,
        Name,
        Type,
        ID,
    }

    public enum ActionComparison
    {
        Start,
        Finish,
        Operator,
        Session,
    }

    public enum OpComparison
    {
        Name,
        Group,
        Inputs,
        Origin,
        Property,
    }

    public enum AgentComparison
    {
        Name,
        Group,
        Role,
        Type,
        ID,
        Text = Name,
    }

    #endregion
}
