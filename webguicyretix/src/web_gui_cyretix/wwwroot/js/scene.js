// 3D view of the IMU (#threejs_content) and the device map (#map), called by the pages through
// JS interop. An ES module: load it with <script type="module" src="js/scene.js">.
import * as THREE from '../lib/three/three.module.js';

let renderer, scene, camera, box, map, marker;

const render = () => renderer && renderer.render(scene, camera);

// kind 1 is the e1-pro (USB) board, anything else the other board.
function makeBox(kind) {
    const [size, color] = kind === 1 ? [[1.6, 1, 0.3], 0x76b900] : [[2, 2, 0.6], 0x5d5d5d];
    return new THREE.Mesh(new THREE.BoxGeometry(...size), new THREE.MeshStandardMaterial({ color }));
}

window.createScene = (dotnetRef) => {
    window.removeScene();
    const el = document.getElementById('threejs_content');
    if (!el) return;
    const w = el.clientWidth || 260, h = 260;
    scene = new THREE.Scene();
    // ROS axes: z up, so roll/pitch/yaw and the quaternion apply unchanged.
    camera = new THREE.PerspectiveCamera(45, w / h, 0.1, 100);
    camera.up.set(0, 0, 1);
    camera.position.set(4, -4, 3);
    camera.lookAt(0, 0, 0);
    scene.add(new THREE.AmbientLight(0xffffff, 1), new THREE.AxesHelper(2));
    const light = new THREE.DirectionalLight(0xffffff, 2);
    light.position.set(3, -2, 5);
    scene.add(light);
    box = makeBox(2);
    scene.add(box);
    renderer = new THREE.WebGLRenderer({ antialias: true, alpha: true });
    renderer.setSize(w, h);
    el.appendChild(renderer.domElement);
    render();
};

window.removeScene = () => {
    if (!renderer) return;
    renderer.domElement.remove();
    renderer.dispose();
    renderer = scene = camera = box = null;
};

// Roll, pitch, yaw in degrees (ClientStatics.QuaternionToEuler).
window.setEuler = (x, y, z) => {
    if (!box) return;
    const r = THREE.MathUtils.degToRad;
    box.rotation.set(r(x), r(y), r(z), 'ZYX');
    render();
};

window.setQuaternion = (x, y, z, w) => {
    if (!box) return;
    box.quaternion.set(x, y, z, w);
    render();
};

window.setIMUObject = (kind) => {
    if (!box) return;
    const b = makeBox(kind);
    b.quaternion.copy(box.quaternion);
    scene.remove(box);
    box.geometry.dispose();
    box.material.dispose();
    scene.add(box = b);
    render();
};

// No tile layer: no map server may be reached, so the marker moves on a blank map.
window.initializeMap = (lat, lon) => {
    if (map) map.remove();
    map = null;
    if (!document.getElementById('map')) return;
    map = L.map('map', { attributionControl: false }).setView([+lat, +lon], 15);
    marker = L.circleMarker([+lat, +lon], { radius: 8, color: '#76b900' }).addTo(map);
};

// Latitude and longitude come as the strings the device sends.
window.updateMap = (lat, lon) => {
    const p = [parseFloat(lat), parseFloat(lon)];
    if (isNaN(p[0]) || isNaN(p[1])) return;
    const el = document.getElementById('map');
    if (!el) return;
    if (!map || map.getContainer() !== el) window.initializeMap(...p);
    marker.setLatLng(p);
    if (!map.getBounds().contains(p)) map.setView(p);
};
