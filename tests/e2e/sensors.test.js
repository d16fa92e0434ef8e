const { test } = require('node:test');
const assert = require('node:assert');
const { gui, startDevice, openGui, withGui } = require('./harness');

const inputs = page => page.$$eval('input', a => a.map(i => i.value));
const go = (page, route) => page.evaluate(r => Blazor.navigateTo(r), route);
// Waits until fn(page) gives something other than before, and returns it.
async function changed(page, fn, before) {
  for (let i = 0; i < 100; i++, await page.waitForTimeout(100)) {
    const now = await fn(page);
    if (JSON.stringify(now) !== JSON.stringify(before)) return now;
  }
  assert.fail('nothing changed from ' + JSON.stringify(before));
}
const moving = async (page, fn) => changed(page, fn, await changed(page, fn, await fn(page)));
// Waits until the first n inputs all show something, and returns their values.
async function filled(page, n) {
  await page.waitForFunction(n => { const a = [...document.querySelectorAll('input')]; return a.length >= n && a.slice(0, n).every(i => i.value); }, n);
  return (await inputs(page)).slice(0, n);
}
async function until(fn, what) {
  for (const end = Date.now() + 15000; !fn(); await new Promise(r => setTimeout(r, 100))) if (Date.now() > end) assert.fail(what);
}
async function stays(page, fn, ms) {
  const before = await fn(page);
  await page.waitForTimeout(ms);
  assert.deepStrictEqual(await fn(page), before);
}
// The newest point of every dataset of every Chart.js chart on the page.
const charts = page => page.$$eval('canvas', a => a.map(c => Chart.getChart(c)).filter(Boolean).map(c => c.data.datasets.map(d => d.data.at(-1))));

// The four charts get a point per axis from the device, and change; so does the 3D view.
async function imuMoves(page) {
  await page.waitForFunction(() => [...document.querySelectorAll('canvas')].filter(c => Chart.getChart(c)?.data.datasets[2]?.data.length > 2).length === 4);
  const view = page.locator('#threejs_content canvas');
  const before = await charts(page), shot = await view.screenshot();
  assert.deepStrictEqual(before.map(c => c.filter(Number.isFinite).length), [3, 3, 3, 3]);
  await page.waitForTimeout(1000);
  (await charts(page)).forEach((c, i) => assert.notDeepStrictEqual(c, before[i]));
  assert(!shot.equals(await view.screenshot()), 'the 3D view does not turn');
}

test('IMU page: Euler, accelerometer, gyroscope and magnetometer charts and the 3D view follow the device', () =>
  withGui(['--device-type', 'imu'], '/debug_imu', imuMoves));

test('IMU calibration page: charts, calibration levels and commands, fusion mode change and reset', () =>
  withGui(['--device-type', 'imu'], '/debug_camera', async (page, device) => {
    await imuMoves(page);
    const dots = 'Array.from(document.querySelectorAll(\'div[style*="border-radius: 50%"]\'), d => +d.style.backgroundColor.startsWith("rgb(118")).join("")';
    await page.waitForFunction(`${dots} === "000100100000"`);   // system, gyroscope, accelerometer, magnetometer
    const ok = page.getByRole('button', { name: 'OK', exact: true });
    for (const [button, command, levels] of [['Sensor bias calibration', 'setBias', '000111111000'], ['Sensor quaternion calibration', 'setQuat', '111111111000']]) {
      await page.getByText(button).click();
      await page.getByText('Do you really want to continue?').waitFor();
      assert(!device.log().includes(command), command + ' sent before the answer');
      await ok.click();
      await page.waitForFunction(`${dots} === "${levels}"`);
      assert.match(device.log(), new RegExp('imu: ' + command));
    }
    const mode = page.locator('.dropdown-toggle');
    assert.strictEqual(await mode.innerText(), 'NDOF');
    await mode.click();
    await page.getByText('COMPASS', { exact: true }).click();
    await page.getByText('Change mode').click();
    await page.getByText('must be restarted').waitFor();
    assert(!device.log().includes('setMode'));
    await ok.click();
    await page.getByText('Device DCM is being reset.').waitFor();
    assert.match(device.log(), /imu: setMode: operation mode COMPASS/);
    await page.waitForURL(gui + '/', { timeout: 20000 });
    await page.goto(gui + '/debug_camera');
    await page.waitForFunction(() => document.querySelector('.dropdown-toggle')?.innerText === 'COMPASS');
  }));

// Fields: status, latitude, longitude, time, satellites, ortho and geoid height, altitude, speed.
// The map follows the position while the box is ticked and stays when it is not.
async function gnssFollows(page, map) {
  await page.waitForFunction(() => document.querySelector('input')?.value === 'Fixed!', null, { timeout: 10000 });
  const f = await filled(page, 9);
  await changed(page, p => inputs(p).then(a => a.slice(1, 4)), f.slice(1, 4));
  await moving(page, map);
  await page.getByText('Update location on the map').click();
  await stays(page, map, 2500);
}

test('GNSS pages /gnss and /debug_gnss: status, fields and map frame follow the device', async () => {
  // No device at first: the GNX page still draws its map, and the app goes on. The stand-in
  // searches for its fix in the first 5 s after it starts.
  const { browser, page, errors } = await openGui('/debug_gnx');
  let device;
  try {
    await page.locator('#map path').waitFor();
    device = await startDevice('--device-type', 'gnx');
    const src = p => p.locator('iframe').getAttribute('src');
    await go(page, '/gnss');
    await page.waitForFunction(() => document.querySelector('input')?.value === 'Searching...');
    await page.waitForFunction(() => document.querySelector('input')?.value === 'Fixed!', null, { timeout: 10000 });
    const [lat, lon] = (await filled(page, 3)).slice(1), now = await src(page);
    assert(now.includes(`bbox=${lon}%2C${lat}%2C`), now);
    await gnssFollows(page, src);
    await go(page, '/debug_gnss');
    await gnssFollows(page, src);
    assert.deepStrictEqual(errors, []);
  } finally {
    await browser.close();
    await device?.stop();
  }
});

test('GNX page: fields follow the device and the map marker moves while the box is ticked', () =>
  withGui(['--device-type', 'gnx'], '/debug_gnx', async page => {
    await page.locator('#map path').waitFor();
    for (let i = 0; i < 3; i++) await page.locator('.leaflet-control-zoom-in').click();   // to street level
    await page.waitForTimeout(1000);
    await gnssFollows(page, p => p.locator('#map path').getAttribute('d'));
  }));

test('Radar page: presence, vitals, charts and position follow the device; nobody there reads 0', () =>
  withGui(['--device-type', 'radar'], '/debug_radar', async page => {
    // presence, x, y, z, heart rate, breath rate, distance
    const f = await filled(page, 7);
    assert.match(f[0], /^Someone/);
    assert(f.slice(1).every(v => /^-?\d/.test(v)), f);
    await moving(page, p => p.locator('.red-dot').getAttribute('style'));
    await moving(page, p => p.locator('.progress-bar').innerText());   // activity
    await changed(page, inputs, f);
    assert.strictEqual((await charts(page)).flat().filter(Number.isFinite).length, 3);
    await page.waitForFunction(() => document.querySelector('input').value === 'Nobody here', null, { timeout: 40000 });
    await page.waitForTimeout(500);
    assert.deepStrictEqual(await inputs(page), ['Nobody here', '0', '0', '0', '0', '0', '0']);
    assert.strictEqual(await page.locator('.progress-bar').innerText(), '0%');
    assert.deepStrictEqual(await charts(page), [[128], [128], [0]]);
  }));

test('/initdebug servo, servo2 and sonar panels show the device values', async () => {
  const cells = p => p.$$eval('td', a => a.map(td => td.innerText));
  await withGui(['--device-type', 'servo'], '/initdebug', async page => {
    await page.getByText('Servo Status').waitFor();
    assert(await page.getByText('fault_code').count());
    await page.getByText('id001').waitFor();
    await moving(page, cells);
  });
  await withGui(['--device-type', 'servo2'], '/initdebug', async page => {
    await page.getByText('Servo2 Status').waitFor();
    await page.getByText('id001').waitFor();
    await moving(page, cells);
    assert.strictEqual(await page.getByText('fault_code').count(), 0);
  });
  await withGui(['--device-type', 'sonar'], '/initdebug', async page => {
    await page.getByText('Sonar Status').waitFor();
    await page.waitForFunction(() => [...document.querySelectorAll('input')].map(i => i.value).join() === 'id001,base_link');
  });
});

test('/debug_n5g and /debug_edgeros show their headings and close the other links', () =>
  withGui(['--device-type', 'imu'], '/debug_imu', async (page, device) => {
    const leave = async (service, to, heading) => {
      await go(page, to);
      await page.getByRole('heading', { name: heading }).waitFor();
      await until(() => device.log().includes(service + ': client disconnected'), to + ' leaves ' + service + ' open');
    };
    await page.waitForFunction(() => Chart.getChart(document.querySelector('canvas'))?.data.labels.length > 0);   // the IMU link is up
    await leave('imu', '/debug_n5g', 'N5G GUI');
    await go(page, '/debug_gnx');
    await filled(page, 9);
    await leave('gnx', '/debug_edgeros', '"No debug information"');
  }));
