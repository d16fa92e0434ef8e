const { test, after } = require('node:test');
const assert = require('node:assert');
const { startDevice, openGui } = require('./harness');

// One stand-in and one page for the file; each test goes on from the state the previous one left
// (monitor comes before deploy, whose Delete removes the model; manage deletes the recording last).
let device, browser, page, errors;
const side = name => page.locator('nav.flex-column').getByText(name, { exact: true }).click();
const button = name => page.locator('button', { hasText: name });
const next = () => page.locator('button:has(.fa-arrow-right)').click();
const shown = text => page.getByText(text).first().waitFor();
const sent = command => device.log().split(`ml: ${command}:`).length - 1;

after(async () => { await browser?.close(); await device?.stop(); });

test('ML: "Coming Soon" until the ML service answers, then the sidebar and dashboard buttons switch screens', async () => {
  ({ browser, page, errors } = await openGui('/debug_ml'));
  await shown('Coming Soon');
  device = await startDevice('--device-type', 'imu');
  await page.reload();
  for (const name of ['Data Acquisition', 'Train', 'Deploy']) {
    await button(name).click();
    await page.locator('h1', { hasText: name }).waitFor();
    await side('Dashboard');
    await shown('Welcome to LansanixAI');
  }
  await side('Monitoring');
  await shown('Anomaly Detection');
  await side('Data Acquisition');
  await button('Record Data').waitFor();
});

test('ML data acquisition: record in five steps; the recording appears in Manage Datasets', async () => {
  await button('Record Data').click();
  await page.getByLabel('AHRS').check();
  await next();
  await page.getByLabel('Orientation').check();
  await page.getByLabel('Gyroscope').check();
  await next();
  await next();
  await shown('Please add a Recording name');
  await shown('Select a name for the recording');
  await page.locator('input[type=text]').fill('walk');
  await next();
  await button('Start Recording').click();
  await page.waitForFunction(() => /Recording 'walk' \(gyro ori\)\.\.\. [1-9]/.test(document.querySelector('input[readonly]')?.value));
  await button('Stop Recording').click();
  await page.waitForFunction(() => /'walk' saved: \d+ samples of gyro ori/.test(document.querySelector('input[readonly]')?.value));
  await next();
  await shown('Successfully recorded your data');
  await side('Dashboard');
  await side('Data Acquisition');
  await button('Manage Datasets').click();
  await shown('walk');
  assert.deepStrictEqual(errors, []);
});

test('ML train: dataset columns, use case and model type, name and contamination checked, trained model on Deploy', async () => {
  await side('Train');
  await page.locator('select').selectOption('walk');
  await page.getByLabel('Gyroscope').waitFor();
  await page.getByLabel('Orientation').waitFor();
  assert.strictEqual(await page.getByLabel('Accelerometer').count(), 0);
  await page.locator('button:has(.fa-plus)').click();
  await page.getByText('Anomaly Detection', { exact: true }).click();
  await page.getByText('PCA', { exact: true }).click();
  await shown('Training Configuration');
  const [contamination, name] = [page.getByPlaceholder('0.001'), page.locator('input[type=text]:not([placeholder])')];
  await contamination.fill('0.1');
  await button('Start Training').click();
  await shown('Please add a Model Name');
  await name.fill('m1');
  await contamination.fill('0.7');
  await button('Start Training').click();
  await shown('Enter a value between 0 and 0.5');
  assert.strictEqual(sent('start training'), 0);
  await contamination.fill('0.1');
  await button('Start Training').click();
  await page.waitForFunction(() => /Training finished: model 'm1'/.test(document.querySelector('input[readonly]')?.value));
  assert.match(device.log(), /start training: Training 'm1' \(PCA for Anomaly Detection on 'walk'\).*contamination 0.1; 7 columns/);
  await side('Deploy');
  await page.locator('span', { hasText: 'm1' }).waitFor();
  assert.deepStrictEqual(errors, []);
});

const light = color => page.waitForFunction(c => getComputedStyle(document.querySelector('.rounded-circle')).backgroundColor === c, color);
const tick = name => page.locator('div.border', { hasText: name }).getByRole('checkbox').check();

test('ML monitor: the light is green, and red while the device reports an anomaly for the deployed model', async () => {
  await side('Monitoring');
  await light('rgb(118, 185, 0)');
  await side('Deploy');
  await tick('m1');
  await button('Deploy').click();
  await side('Monitoring');
  await light('rgb(220, 53, 69)');
  await side('Deploy');
  await button('Stop Model').click();
  await side('Monitoring');
  await light('rgb(118, 185, 0)');
});

test('ML deploy: one model and a threshold in 0..1 deploy it; the banner stops it; Delete removes the ticked models', async () => {
  await side('Deploy');
  assert(await button('Deploy').isDisabled());
  await tick('m1');
  await page.getByPlaceholder('0.5').fill('1.5');
  await shown('Enter a value between 0 and 1');
  await button('Deploy').click();
  assert.strictEqual(sent('start deploy'), 1);
  await page.getByPlaceholder('0.5').fill('0.2');
  await button('Deploy').click();
  await shown('Model Deployed');
  await shown('Model m1 runs at the moment');
  assert.strictEqual(await page.locator('.opacity-50.pointer-events-none', { hasText: 'm1' }).count(), 1);
  assert.match(device.log(), /start deploy: Deploying 'm1'\.\.\. filter threshold 0.2/);
  await button('Stop Model').click();
  await page.getByText('Model m1 runs at the moment').waitFor({ state: 'detached' });
  await tick('m1');
  await button('Delete').click();
  await page.locator('span', { hasText: 'm1' }).waitFor({ state: 'detached' });
  assert.match(device.log(), /delete models: Deleted models: m1/);
  assert.deepStrictEqual(errors, []);
});

test('ML data acquisition, manage: ticked recordings are deleted on the device and from the list', async () => {
  await side('Dashboard');
  await side('Data Acquisition');
  await button('Manage Datasets').click();
  assert(await button('Delete').isDisabled());
  await tick('walk');
  await button('Delete').click();
  await page.locator('span', { hasText: 'walk' }).waitFor({ state: 'detached' });
  assert.match(device.log(), /delete recordings: Deleted recordings: walk/);
  assert.deepStrictEqual(errors, []);
});
