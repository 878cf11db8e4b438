using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    /// <summary>What the apply wave still holds back: a node not yet reached, an edge not yet passed.</summary>
    internal interface ILearnReveal
    {
        bool Reached(string talentId);
        bool Passed(string edgeKey);
    }

    /// <summary>The nodes the apply wave runs over.</summary>
    internal interface ILearnWaveNodes
    {
        float RadiusOf(string id);
        bool IsKeystone(string id);
        void SetWaveLight(string id, float amount);
        void SetWavePop(string id, float factor);
    }

    /// <summary>The lines the apply wave fills, addressed by <see cref="LearningPath.Index"/>.</summary>
    internal interface ILearnWavePaths
    {
        void CollectLearning(ISet<string> newIds, Func<string, bool> learned, List<LearningPath> into);
        void SetFill(int path, float covered);
        void EndFill(int path);
        void ClearFills();
        Vector2 PointAt(int path, float covered);
    }

    /// <summary>Ring outlines around a node; a null colour leaves that ring out.</summary>
    internal interface INodeMarks
    {
        void SetMark(string id, Color? inner, Color? outer);
    }
}
