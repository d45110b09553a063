/*
 * Advances a map squad toward the player's selected node, one node per move, and only on every
 * (deathsquadMoveInterval + 1)-th call. The squad's node and step counter live in saveDeathsquad,
 * so progress persists with the save. A path from the squad's node to holoMap.group.selectedNode
 * is found with the generic pathfinder, and the squad takes only the first step of it.
 */
namespace Metamap
{
    using RENDAREN;
    using MeshGenerator;
    using UnityEngine;
    using UnityEngine.UI;

    public class Deathsquad : MonoBehaviour
    {
        public int levelIndex { get { return saveDeathsquad.levelIndex; } }
        public MetamapHolo holoMap;
        public SaveDeathsquad saveDeathsquad;
        public void MoveToNextLevel()
        {
            Pathfinder<NodeItem> pathfinder = new Pathfinder<NodeItem>
            {
                getNeighbors = (NodeItem node) => node.links,
                getHeuristic = (NodeItem a, NodeItem b) => Vector3.Distance(a.node.worldPosition, b.node.worldPosition)
            };
            MetamapDifficultyData difficultyData = ChapterDatabase.GetMetamapDifficultyData(Session.current.save);
            // The step counter cycles modulo interval + 1. With deathsquadMoveInterval 2 it goes
            // 1, 2, 0, so the squad tries to move on every third call.
            this.saveDeathsquad.step = (this.saveDeathsquad.step + 1) % (difficultyData.deathsquadMoveInterval + 1);
            if (this.saveDeathsquad.step > 0)
            {
                return;
            }
            // solved[0] is the squad's own node and solved[1] is the next step.
            NodeItem[] solved = pathfinder.Solve(this.holoMap.group.nodes[this.levelIndex], this.holoMap.group.selectedNode);
            // Length is 1 when the squad already stands on the selected node. With the
            // non-negative cost and distance heuristic used here, an unreachable target also
            // yields only the start node, so the squad stays put.
            if (solved.Length > 1)
            {
                // The squad only enters Normal levels and waits in front of any other type.
                if (solved[1].node.levelType != LevelType.Normal)
                {
                    return;
                }
                // The move is skipped if another squad already occupies the next node.
                foreach (Deathsquad deathsquad in this.holoMap.deathsquads)
                {
                    if (deathsquad.levelIndex == solved[1].node.levelIndex)
                    {
                        return;
                    }
                }
                this.saveDeathsquad.levelIndex = solved[1].node.levelIndex;
                this.holoMap.UpdateDeathsquadPosition(this);
            }
        }

    }

    
}
