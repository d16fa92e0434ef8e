const { test } = require('node:test');
const assert = require('node:assert');
const { startDevice, openGui } = require('./harness');

test('dashboard fills its form and info fields from the device', async () => {
  const device = await startDevice('--device-type', 'imu');
  const { browser, page, errors } = await openGui('/');
  try {
    await page.getByText('Save & Reboot').waitFor();
    await page.waitForFunction(() => [...document.querySelectorAll('input')].some(i => i.value === '127.0.0.1'), null, { timeout: 30000 });
    assert.deepStrictEqual(errors, []);
  } finally {
    await browser.close();
    await device.stop();
  }
});
