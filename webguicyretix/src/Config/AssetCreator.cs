/*
 * Builds a fixed, in-memory catalog of eight Asset records and exposes it through one static list.
 * Calling init creates a fresh list and appends the eight entries in a set order, so asset_list[0]
 * has id "1" and asset_list[7] has id "8". The list stays null until init or another assignment
 * sets it. Each entry is filled field by field from literals, with zero-filled byte arrays for
 * package and image.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Common;


namespace Config
{
    /// <summary>
    /// Static holder with no constructor; the whole catalog lives in the shared asset_list field.
    /// </summary>
    public static class AssetCreator
    {
        /// <summary>
        /// Shared by every caller; init swaps in a new list rather than clearing the old one, so a
        /// reference taken before a later init still points at the earlier list.
        /// </summary>
        public static List<Asset> asset_list;


        /// <summary>
        /// Fills asset_list with the same eight literal entries every time it runs; it reads no
        /// input and returns nothing.
        /// </summary>
        public static void init()
        {
            // Replacing the list before adding is what keeps repeated calls from piling up
            // entries: two calls leave eight items, not sixteen.
            asset_list = new List<Asset>();
            // Faces
            Asset asset1 = new Asset();
            asset1.image_path = "img/a1.png";
            asset1.name = "Face Detection";
            // Each asset gets its own new device list, so changing one asset's compatibility never
            // affects another's.
            asset1.compatible_devices = new List<OliveDevices>();
            // Across the catalog four assets list Device (ids 1, 2, 5, 6) and five list Robot (ids
            // 2, 3, 4, 7, 8).
            asset1.compatible_devices.Add(OliveDevices.Device);
            asset1.cpu_usage = 20;
            asset1.memory_usage = 30;
            // Terms are comma-separated without spaces and keep their mixed case, e.g.
            // "detection,Motion,fall" splits into three terms.
            asset1.key_words = "detection,opencv,face";
            // Ids are strings, not numbers, and follow insertion order from "1" to "8" with no
            // repeats.
            asset1.id = "1";
            asset1.file_size = 20;
            asset1.last_update_date = new DateTime(2021, 10, 10);
            asset1.release_date = new DateTime(2021, 2, 25);
            asset1.price = 50;
            // The f suffix makes the literal a float; ratings across the catalog run from 4.2 (id
            // 7) to 4.9 (id 4).
            asset1.rating = 4.6f;
            // All eight entries share state Active, lifecycle Published, and "1.0" for both
            // version and minimum_device_version.
            asset1.state = AssetState.Active;
            asset1.lifecycle = AssetLifeCycle.Published;
            asset1.storage_usage = 25;
            asset1.version = "1.0";
            // new byte[5000] yields 5000 zero bytes; every asset gets its own array of this size,
            // and its image gets 120 zero bytes.
            asset1.package = new byte[5000];
            asset1.minimum_device_version = "1.0";
            asset1.image = new byte[120];
            asset1.device_public_key = "";
            asset1.description = "It can detect faces using OpenCV api";
            asset1.developer_name = "Alex Morgan";
            // Insertion order fixes list position: this entry sits at index 0.
            asset_list.Add(asset1);


            // Fall
            Asset asset2 = new Asset();
            asset2.image_path = "img/a2.png";
            asset2.name = "Fall Detection";
            asset2.compatible_devices = new List<OliveDevices>();
            // The only entry with two devices, added Robot first and then Device.
            asset2.compatible_devices.Add(OliveDevices.Robot);
            asset2.compatible_devices.Add(OliveDevices.Device);
            asset2.cpu_usage = 5;
            asset2.memory_usage = 10;
            asset2.key_words = "detection,Motion,fall";
            asset2.id = "2";
            asset2.file_size = 15;
            asset2.last_update_date = new DateTime(2021, 9, 10);
            asset2.release_date = new DateTime(2021, 2, 26);
            // Prices across the eight entries range from 20 (id 4) to 70 (id 5).
            asset2.price = 30;
            asset2.rating = 4.7f;
            asset2.state = AssetState.Active;
            asset2.lifecycle = AssetLifeCycle.Published;
            asset2.storage_usage = 19;
            asset2.version = "1.0";
            asset2.package = new byte[5000];
            asset2.minimum_device_version = "1.0";
            asset2.image = new byte[120];
            asset2.device_public_key = "";
            asset2.description = "It can detect fall situation using signal processing";
            asset2.developer_name = "Sam Porter";
            // This entry sits at index 1.
            asset_list.Add(asset2);

            //Kalman
            Asset asset3 = new Asset();
            asset3.image_path = "img/a3.png";
            asset3.name = "Kalman Filter";
            asset3.compatible_devices = new List<OliveDevices>();
            asset3.compatible_devices.Add(OliveDevices.Robot);
            asset3.cpu_usage = 5;
            asset3.memory_usage = 15;
            asset3.key_words = "filter,Motion,kalman";
            asset3.id = "3";
            asset3.file_size = 10;
            asset3.last_update_date = new DateTime(2021, 9, 1);
            asset3.release_date = new DateTime(2021, 2, 27);
            asset3.price = 25;
            asset3.rating = 4.4f;
            asset3.state = AssetState.Active;
            asset3.lifecycle = AssetLifeCycle.Published;
            asset3.storage_usage = 20;
            asset3.version = "1.0";
            asset3.package = new byte[5000];
            asset3.minimum_device_version = "1.0";
            asset3.image = new byte[120];
            asset3.device_public_key = "";
            asset3.description = "It can filter Acc and Gyro datas to calculate AHRS";
            asset3.developer_name = "Alex Morgan";
            // This entry sits at index 2.
            asset_list.Add(asset3);

            //Lowpass
            Asset asset4 = new Asset();
            asset4.image_path = "img/a4.png";
            asset4.name = "Lowpass Filter";
            asset4.compatible_devices = new List<OliveDevices>();
            asset4.compatible_devices.Add(OliveDevices.Robot);
            // Lowest CPU figure in the catalog at 2; the highest is 50, for id 5.
            asset4.cpu_usage = 2;
            asset4.memory_usage = 10;
            asset4.key_words = "filter,Motion,Lowpass";
            asset4.id = "4";
            asset4.file_size = 10;
            asset4.last_update_date = new DateTime(2021, 10, 1);
            asset4.release_date = new DateTime(2021, 2, 27);
            asset4.price = 20;
            // Highest rating in the catalog at 4.9.
            asset4.rating = 4.9f;
            asset4.state = AssetState.Active;
            asset4.lifecycle = AssetLifeCycle.Published;
            asset4.storage_usage = 15;
            asset4.version = "1.0";
            asset4.package = new byte[5000];
            asset4.minimum_device_version = "1.0";
            asset4.image = new byte[120];
            asset4.device_public_key = "";
            asset4.description = "It can filter imu's output with a lowpass filter";
            asset4.developer_name = "Sam Porter";
            // This entry sits at index 3.
            asset_list.Add(asset4);

            //Semantic Segmentation
            Asset asset5 = new Asset();
            asset5.image_path = "img/a5.png";
            asset5.name = "Semantic Segmentation";
            asset5.compatible_devices = new List<OliveDevices>();
            asset5.compatible_devices.Add(OliveDevices.Device);
            // Highest CPU figure (50) of all eight, matched with the highest price (70).
            asset5.cpu_usage = 50;
            asset5.memory_usage = 50;
            asset5.key_words = "Segmentation,Camera,Semantic";
            asset5.id = "5";
            asset5.file_size = 20;
            asset5.last_update_date = new DateTime(2021, 10, 12);
            asset5.release_date = new DateTime(2021, 4, 15);
            asset5.price = 70;
            asset5.rating = 4.5f;
            asset5.state = AssetState.Active;
            asset5.lifecycle = AssetLifeCycle.Published;
            asset5.storage_usage = 45;
            asset5.version = "1.0";
            asset5.package = new byte[5000];
            asset5.minimum_device_version = "1.0";
            asset5.image = new byte[120];
            asset5.device_public_key = "";
            asset5.description = "It can segment the camera streams";
            asset5.developer_name = "Chris Walden";
            // This entry sits at index 4.
            asset_list.Add(asset5);

            //Yolo3
            Asset asset6 = new Asset();
            asset6.image_path = "img/a6.png";
            asset6.name = "Object Detection";
            asset6.compatible_devices = new List<OliveDevices>();
            asset6.compatible_devices.Add(OliveDevices.Device);
            asset6.cpu_usage = 40;
            asset6.memory_usage = 55;
            asset6.key_words = "Segmentation,Camera,Semantic";
            asset6.id = "6";
            // Largest file_size (23) in the catalog; this entry also has the largest memory (55)
            // and storage (60) figures.
            asset6.file_size = 23;
            asset6.last_update_date = new DateTime(2021, 9, 12);
            asset6.release_date = new DateTime(2021, 3, 15);
            asset6.price = 60;
            asset6.rating = 4.6f;
            asset6.state = AssetState.Active;
            asset6.lifecycle = AssetLifeCycle.Published;
            asset6.storage_usage = 60;
            asset6.version = "1.0";
            asset6.package = new byte[5000];
            asset6.minimum_device_version = "1.0";
            asset6.image = new byte[120];
            asset6.device_public_key = "";
            asset6.description = "It can detect objects using Yolo 3 algorithm";
            asset6.developer_name = "Chris Walden";
            // This entry sits at index 5.
            asset_list.Add(asset6);

            //Step Count
            Asset asset7 = new Asset();
            asset7.image_path = "img/a7.png";
            asset7.name = "Foot Step Counter";
            asset7.compatible_devices = new List<OliveDevices>();
            asset7.compatible_devices.Add(OliveDevices.Robot);
            asset7.cpu_usage = 20;
            asset7.memory_usage = 27;
            asset7.key_words = "Counter,Foot,Motion,Steps";
            asset7.id = "7";
            asset7.file_size = 13;
            asset7.last_update_date = new DateTime(2021, 8, 12);
            asset7.release_date = new DateTime(2021, 4, 15);
            asset7.price = 30;
            // Lowest rating in the catalog at 4.2.
            asset7.rating = 4.2f;
            asset7.state = AssetState.Active;
            asset7.lifecycle = AssetLifeCycle.Published;
            // Lowest storage figure in the catalog at 14.
            asset7.storage_usage = 14;
            asset7.version = "1.0";
            asset7.package = new byte[5000];
            asset7.minimum_device_version = "1.0";
            asset7.image = new byte[120];
            asset7.device_public_key = "";
            asset7.description = "It can detect and count foot steps";
            asset7.developer_name = "Chris Walden";
            // This entry sits at index 6.
            asset_list.Add(asset7);

            //Tracker
            Asset asset8 = new Asset();
            asset8.image_path = "img/a8.png";
            asset8.name = "Motion Tracker";
            asset8.compatible_devices = new List<OliveDevices>();
            asset8.compatible_devices.Add(OliveDevices.Robot);
            asset8.cpu_usage = 25;
            asset8.memory_usage = 30;
            asset8.key_words = "Tracker,Detection,Motion";
            asset8.id = "8";
            asset8.file_size = 16;
            asset8.last_update_date = new DateTime(2021, 8, 12);
            asset8.release_date = new DateTime(2021, 4, 15);
            asset8.price = 30;
            asset8.rating = 4.3f;
            asset8.state = AssetState.Active;
            asset8.lifecycle = AssetLifeCycle.Published;
            asset8.storage_usage = 18;
            asset8.version = "1.0";
            asset8.package = new byte[5000];
            asset8.minimum_device_version = "1.0";
            asset8.image = new byte[120];
            asset8.device_public_key = "";
            asset8.description = "It can detect and track motions. ";
            asset8.developer_name = "Sam Porter";
            // Eighth and last entry at index 7; init ends here, leaving asset_list with exactly
            // eight items.
            asset_list.Add(asset8);

        }

    }
}
