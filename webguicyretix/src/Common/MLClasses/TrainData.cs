using System.Collections.Generic;

namespace Common.MLClasses
{
    /// <summary>
    /// Plain data sent to start a training session; every member is null or zero until the caller
    /// sets it.
    /// </summary>
    public class TrainData
    {
        /// <summary>
        /// Model's name which in train session will save the output model with this name
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// Use case of the model
        /// </summary>
        public string UseCase { get; set; }

        /// <summary>
        /// Ml Model type
        /// </summary>
        public string ModelType { get; set; }

        /// <summary>
        /// Dataset name which needs to be selected to train model on it
        /// </summary>
        public string DatasetName { get; set; }

        /// <summary>
        /// Data augmentation value which will be used to increase the training dataset
        /// </summary>
        public double ContanimationValue { get; set; }

        /// <summary>
        /// Selected data in the dataset to be used in training
        /// </summary>
        public Dictionary<string, bool> DataSelection { get; set; }
    }
}
