// Starts the device stand-in and chromium for the browser tests; test.sh starts the GUI.
const { spawn } = require('node:child_process');
const net = require('node:net');
const path = require('node:path');
const assert = require('node:assert');
const { chromium } = require('playwright-core');

const gui = 'http://127.0.0.1:5000';
const standIn = path.join(__dirname, '../../stubs/DeviceStandIn/bin/Debug/net10.0/DeviceStandIn.dll');

function waitForPort(port, until = Date.now() + 60000) {
  return new Promise((resolve, reject) => {
    const socket = net.connect(port, '127.0.0.1');
    socket.on('connect', () => { socket.end(); resolve(); });
    socket.on('error', () => {
      if (Date.now() > until) reject(new Error('nothing listens on ' + port));
      else setTimeout(() => waitForPort(port, until).then(resolve, reject), 200);
    });
  });
}

// Starts the stand-in with the given options; log() is what it printed (every command it received).
async function startDevice(...args) {
  const device = spawn('dotnet', [standIn, ...args], { stdio: ['ignore', 'pipe', 'inherit'] });
  let log = '';
  device.stdout.on('data', data => { log += data; });
  for (const port of [5400, 5500, 5530, 5550, 5560, 5600, 4200, 8888]) await waitForPort(port);
  return {
    log: () => log,
    stop: () => new Promise(resolve => { device.on('exit', resolve); device.kill(); }),
  };
}

// Opens the GUI at route in a fresh headless chromium (options: the page's, e.g. locale); only this
// machine is ever reached.
async function openGui(route, options = {}) {
  const browser = await chromium.launch({
    executablePath: '/usr/bin/chromium',
    args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update', '--disable-sync'],
  });
  const page = await browser.newPage(options);
  const errors = [];
  page.on('pageerror', error => errors.push(error));
  await page.route(url => url.hostname !== '127.0.0.1', request => request.abort());
  await page.goto(gui + route);
  return { browser, page, errors };
}

// Runs body(page, device) on route against a stand-in started with args; no page error allowed.
async function withGui(args, route, body) {
  const device = await startDevice(...args);
  const { browser, page, errors } = await openGui(route);
  try {
    await body(page, device);
    assert.deepStrictEqual(errors, []);
  } finally {
    await browser.close();
    await device.stop();
  }
}

module.exports = { gui, startDevice, openGui, withGui };
