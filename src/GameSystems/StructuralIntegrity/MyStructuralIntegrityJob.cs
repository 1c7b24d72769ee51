/*
 * Groups the rigid-body records of one grid SI component and reports when that group has come to
 * rest. Adding, removing or resetting bodies marks the job as waiting. Update, polled from the
 * main thread, then calls the given action the first time it finds every body in the group
 * inactive, and clears the flag so the action is not repeated until the next change. UpdateGravity
 * refreshes each body's gravity from its current position.
 */
using Medieval.Entities.Components.Grid;
using System;
using System.Collections.Generic;
using VRage.Entities.Gravity;
using VRageMath;

namespace Medieval.GameSystems.StructuralIntegrity
{
    public class MyStructuralIntegrityJob
    {
        private List<MyRigidBodyData> m_rigidBodyDatas = new List<MyRigidBodyData>();
        private bool m_waitingForFinish;

        internal void AddRigidBodyData(MyRigidBodyData rBodyData)
        {
            m_rigidBodyDatas.Add(rBodyData);
            m_waitingForFinish = true;
        }

        internal void RemoveRigidBodyData(MyRigidBodyData rBodyData)
        {
            m_rigidBodyDatas.Remove(rBodyData);
            m_waitingForFinish = true;
        }

        internal void UpdateGravity()
        {
            foreach (var rbodyData in m_rigidBodyDatas)
            {
                Vector3 grav = MyGravityProviderSystem.CalculateNaturalGravityInPoint(rbodyData.RigidBody.Position, true);
                rbodyData.RigidBody.Gravity = grav;
            }

        }

        internal void Reset()
        {
            foreach (var rbodyData in m_rigidBodyDatas)
            {
                rbodyData.Reset();
                // Reset turns deactivation off, so this wake-up keeps the body stepping until its
                // constraints settle.
                rbodyData.RigidBody.ForceActivate();
            }
            m_waitingForFinish = true;
        }

        internal void Update(Action readyAction)
        {
            bool stillActive = false;
            foreach (var rbodyData in m_rigidBodyDatas)
            {
                if (rbodyData.RigidBody.IsActive)
                {
                    stillActive = true;
                    break;
                }
            }

            // An empty group counts as settled, so a pending action fires on the next poll.
            if (m_waitingForFinish && !stillActive)
            {
                m_waitingForFinish = false;
                readyAction();
            }

        }

        internal bool IsEmpty
        {
            get
            {
                return m_rigidBodyDatas.Count == 0;
            }
        }
    }
}
