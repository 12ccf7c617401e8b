// Stand-in for ML-Agents: only the members the scripts and their host call.
// No trainer runs; the host calls the agent's methods and reads its reward and observations.
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        /// <summary>
        /// MaxStep ends no episode in this stub, unlike ML-Agents; the host counts the steps.
        /// </summary>
        public int MaxStep;
        public float CumulativeReward { get; private set; }

        // Called once before the agent's first episode
        public virtual void Initialize()
        {
        }

        // Called at the beginning of each episode
        public virtual void OnEpisodeBegin()
        {
        }

        // Called with the actions of each decision
        public virtual void OnActionReceived(float[] vectorAction)
        {
        }

        // Called to make the actions when no trainer decides
        public virtual void Heuristic(float[] actionsOut)
        {
        }

        // Called before each decision to fill the observations
        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        // Adds to the episode's reward
        public void AddReward(float reward)
        {
            CumulativeReward += reward;
        }

        // Called by the host to start an episode: its reward starts from 0
        public void BeginEpisode()
        {
            CumulativeReward = 0;
            OnEpisodeBegin();
        }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        public List<float> observations = new List<float>();

        // Adds the values to the observations, in order
        public void AddObservation(float[] values)
        {
            observations.AddRange(values);
        }
    }
}
