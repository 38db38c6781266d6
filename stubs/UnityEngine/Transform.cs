// Stand-in for the Unity engine's Transform and RectTransform: plain, runs the scripts, draws nothing.
// The hierarchy and the math are real: a point goes to world space through each parent's scale,
// rotation and position in turn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Each Transform keeps only its local position, rotation and scale; world values are worked
    /// out on every read by walking up the parents.
    /// </summary>
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component {
        [NonSerialized] internal Transform parent_;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        Vector3 localPosition_;
        Quaternion localRotation_ = Quaternion.identity;
        Vector3 localScale_ = new Vector3(1f, 1f, 1f);

        internal Transform() { }

        public Vector3 localPosition {
            get { return localPosition_; }
            set { localPosition_ = value; }
        }

        public Quaternion localRotation {
            get { return localRotation_; }
            set { localRotation_ = value; }
        }

        public Vector3 localScale {
            get { return localScale_; }
            set { localScale_ = value; }
        }

        public Vector3 position {
            get { return parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_); }
            set { localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
            set { localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
        }

        /// <summary>
        /// Only the per-axis scales are multiplied, so rotation plays no part here, unlike Unity.
        /// Example: a child turned 90° about z under a parent scaled (2,1,1) gives (2,1,1) in this
        /// stub, but (1,2,1) in Unity.
        /// </summary>
        public Vector3 lossyScale => parent_ == null ? localScale_ : Scale(parent_.lossyScale, localScale_);

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles {
            get { return localRotation_.eulerAngles; }
            set { localRotation_ = Quaternion.Euler(value); }
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        Vector3 TransformPoint(Vector3 point) {
            Vector3 p = localRotation_ * Scale(localScale_, point) + localPosition_;
            return parent_ == null ? p : parent_.TransformPoint(p);
        }

        internal Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 p = parent_ == null ? point : parent_.InverseTransformPoint(point);
            return Scale(Inverted(localScale_), Quaternion.Inverse(localRotation_) * (p - localPosition_));
        }

        static Vector3 Scale(Vector3 a, Vector3 b) {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        static Vector3 Inverted(Vector3 s) {
            return new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);
        }

        public void Translate(Vector3 translation) {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo) {
            position += relativeTo == Space.World ? translation : rotation * translation;
        }

        public void Translate(float x, float y, float z) {
            Translate(new Vector3(x, y, z), Space.Self);
        }

        public void Translate(float x, float y, float z, Space relativeTo) {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 eulers, Space relativeTo) {
            Quaternion turn = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) {
                localRotation_ = localRotation_ * turn;
            } else {
                rotation = turn * rotation;
            }
        }

        public void Rotate(Vector3 axis, float angle) {
            localRotation_ = localRotation_ * Quaternion.AngleAxis(angle, axis);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        public void LookAt(Vector3 worldPosition) {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            Vector3 forward = worldPosition - position;
            if (forward != Vector3.zero) {
                rotation = Quaternion.LookRotation(forward, worldUp);
            }
        }

        public void LookAt(Transform target, Vector3 worldUp) {
            LookAt(target.position, worldUp);
        }

        // --- hierarchy ---

        /// <summary>The parent; setting it keeps the world position, as SetParent(p) does.</summary>
        public Transform parent {
            get { return parent_; }
            set { SetParent(value, true); }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) {
            if (index < 0 || index >= children.Count) {
                throw new IndexOutOfRangeException("Transform child out of bounds");
            }
            return children[index];
        }

        public void SetParent(Transform parent) {
            SetParent(parent, true);
        }

        /// <summary>Moves under parent (last child); activeInHierarchy changes call OnEnable/OnDisable.</summary>
        public void SetParent(Transform parent, bool worldPositionStays) {
            if (parent == parent_) {
                return;
            }
            for (Transform t = parent; t != null; t = t.parent_) {
                if (t == this) {
                    return;
                }
            }
            Vector3 pos = worldPositionStays ? position : default;
            Quaternion rot = worldPositionStays ? rotation : default;
            Vector3 scale = worldPositionStays ? lossyScale : default;
            var objects = new List<GameObject>();
            gameObject.CollectHierarchy(objects);
            var before = new bool[objects.Count];
            for (int i = 0; i < objects.Count; i++) {
                before[i] = objects[i].activeInHierarchy;
            }
            AttachTo(parent);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                localScale = parent_ == null ? scale : Scale(scale, Inverted(parent_.lossyScale));
            }
            Engine.ApplyActivation(objects, before);
        }

        /// <summary>Moves under parent with the local values kept and no lifecycle calls.</summary>
        internal void AttachTo(Transform parent) {
            parent_?.children.Remove(this);
            parent_ = parent;
            parent?.children.Add(this);
            gameObject.RefreshActive();
        }

        public void DetachChildren() {
            foreach (Transform child in children.ToArray()) {
                child.SetParent(null, true);
            }
        }

        /// <summary>
        /// Every root gives 0 in this stub, unlike Unity, where a root's index is its place among
        /// the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() {
            return parent_ == null ? 0 : parent_.children.IndexOf(this);
        }

        /// <summary>
        /// On a root this does nothing in this stub, unlike Unity, which moves the root among the
        /// scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int index) {
            if (parent_ == null) {
                return;
            }
            List<Transform> siblings = parent_.children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>Takes the place, local values and children of the Transform it replaces.</summary>
        internal void TakeOver(Transform old) {
            localPosition_ = old.localPosition_;
            localRotation_ = old.localRotation_;
            localScale_ = old.localScale_;
            if (old.parent_ != null) {
                int index = old.parent_.children.IndexOf(old);
                old.parent_.children[index] = this;
                parent_ = old.parent_;
            }
            children = old.children;
            foreach (Transform child in children) {
                child.parent_ = this;
            }
            old.children = new List<Transform>();
            old.parent_ = null;
            old.destroyed = true;
        }
    }

    /// <summary>
    /// A UI Transform: a rectangle of sizeDelta around its pivot, placed at anchoredPosition in the parent
    /// (the anchors sit together at the parent's pivot, so anchoredPosition is the local x and y).
    /// </summary>
    public class RectTransform : Transform {
        Vector2 sizeDelta_ = new Vector2(100f, 100f);
        Vector2 pivot_ = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 anchoredPosition {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta {
            get { return sizeDelta_; }
            set { sizeDelta_ = value; }
        }

        public Vector2 pivot {
            get { return pivot_; }
            set { pivot_ = value; }
        }

        public Rect rect => new Rect(-pivot_.x * sizeDelta_.x, -pivot_.y * sizeDelta_.y, sizeDelta_.x, sizeDelta_.y);

        /// <summary>
        /// An empty body in this stub, which has nothing to refresh because rect is computed from
        /// sizeDelta and pivot on each read. Unity recomputes the RectTransform's data here.
        /// </summary>
        public void ForceUpdateRectTransforms() { }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray) {
            if (fourCornersArray == null || fourCornersArray.Length < 4) {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            Vector3 scale = lossyScale;
            Quaternion rot = rotation;
            Vector3 pos = position;
            fourCornersArray[0] = pos + rot * new Vector3(r.x * scale.x, r.y * scale.y, 0f);
            fourCornersArray[1] = pos + rot * new Vector3(r.x * scale.x, r.yMax * scale.y, 0f);
            fourCornersArray[2] = pos + rot * new Vector3(r.xMax * scale.x, r.yMax * scale.y, 0f);
            fourCornersArray[3] = pos + rot * new Vector3(r.xMax * scale.x, r.y * scale.y, 0f);
        }
    }

    /// <summary>
    /// Screen points against UI rectangles. Without a camera (an overlay canvas) world space is screen
    /// space; with one, the camera's ray meets the rectangle's plane.
    /// </summary>
    public static class RectTransformUtility {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out Vector2 local) && rect.rect.Contains(local);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
            localPoint = Vector2.zero;
            Vector3 world = screenPoint;
            if (cam != null) {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                var plane = new Plane(rect.rotation * Vector3.back, rect.position);
                if (!plane.Raycast(ray, out float enter)) {
                    return false;
                }
                world = ray.GetPoint(enter);
            }
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
