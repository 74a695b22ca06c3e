using System;
using System.Xml.Serialization;

namespace DravoNia.Modeling
{
    #region Enumerations

    /// <summary>
    /// Keys for choosing which field a model list is ordered or compared by.
    /// </summary>
    public enum ModelComparison
    {
        Name,
        Type,
        Source,
        Time,
    }

    public enum SessionComparison
    {
        Begin,
        End,
        Agent,
    }

    /// <summary>
    /// Keys for choosing which field actions are ordered or compared by.
    /// </summary>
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
    }

    public enum AgentComparison
    {
        Name,
        Group,
        Role,
    }

    #endregion
}
